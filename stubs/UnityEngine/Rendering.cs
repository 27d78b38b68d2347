// Stand-in for Unity's cameras and renderers: nothing is drawn; a renderer has a blank placeholder size set by the scene code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine {
    public class Material : Object {
        public Color color { get; set; } = Color.white;
        public Material(Material source) { name = source.name; color = source.color; }
        public Material() { }
    }

    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public void Optimize() { }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }

        public void RecalculateBounds() {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class Renderer : Component {
        bool m_Enabled = true;
        Material m_Material;

        // Stand-in only: the blank placeholder's size in local units (the art is missing).
        public Vector3 placeholderSize = new Vector3(1f, 1f, 0f);

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        public bool receiveShadows { get; set; }
        public bool useLightProbes { get; set; }
        /// <summary>
        /// Only the first material is kept, and the getter always returns a one-element array that
        /// may hold null, whereas Unity keeps the whole array that was assigned.
        /// </summary>
        public Material[] sharedMaterials { get { return new[] { m_Material }; } set { m_Material = value.Length > 0 ? value[0] : null; } }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }

        public Bounds bounds {
            get {
                if (this is LineRenderer line && line.positionCount > 0) return line.PositionBounds();
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var local = mesh != null && mesh.vertices.Length > 0 ? mesh.bounds : new Bounds(Vector3.zero, placeholderSize);
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                var min = local.min;
                var max = local.max;
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return b;
            }
        }

        public bool isVisible {
            get {
                if (!m_Enabled || !gameObject.activeInHierarchy) return false;
                var b = bounds;
                // Visibility is worked out on each read as a 2D box overlap with each enabled
                // camera's view rectangle, whereas Unity reports whether any camera actually
                // rendered the renderer.
                return Camera.allCameras.Any(c => c.ViewBounds().Intersects2D(b));
            }
        }
    }

    public class MeshRenderer : Renderer {
    }

    public class LineRenderer : Renderer {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        public int positionCount { get { return m_Positions.Count; } set { SetVertexCount(value); } }

        public void SetVertexCount(int count) {
            while (m_Positions.Count < count) m_Positions.Add(Vector3.zero);
            while (m_Positions.Count > count) m_Positions.RemoveAt(m_Positions.Count - 1);
        }

        public void SetPosition(int index, Vector3 position) {
            m_Positions[index] = position;
        }

        // Stand-in only: a line's bounds hold its points (world space).
        internal Bounds PositionBounds() {
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions) b.Encapsulate(p);
            return b;
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// The default is 384 world units, whereas a Unity camera defaults to an orthographic size
        /// of 5.
        /// </summary>
        public float orthographicSize { get; set; } = 384f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras {
            get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) {
            // Every camera is mapped as orthographic and z passes through as depth, whereas Unity
            // maps points through the perspective projection for a perspective camera.
            float unit = orthographicSize / (Screen.height * 0.5f);
            var local = new Vector3((p.x - Screen.width * 0.5f) * unit, (p.y - Screen.height * 0.5f) * unit, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p) {
            float unit = orthographicSize / (Screen.height * 0.5f);
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / unit + Screen.width * 0.5f, local.y / unit + Screen.height * 0.5f, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p) {
            var s = WorldToScreenPoint(p);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Ray ScreenPointToRay(Vector3 p) {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
        }

        internal Bounds ViewBounds() {
            var c = transform.position;
            return new Bounds(new Vector3(c.x, c.y, 0f), new Vector3(orthographicSize * aspect * 2f, orthographicSize * 2f, 0f));
        }
    }

    internal static class BoundsExtensions {
        internal static bool Intersects2D(this Bounds a, Bounds b) {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }
    }
}
