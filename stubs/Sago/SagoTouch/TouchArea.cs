// Replacement of the maker's framework (SagoTouch.TouchArea), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoTouch {
    // Hit-tests touches against its bounds in world space and tells every ITouchAreaObserver on its GameObject.
    public class TouchArea : MonoBehaviour, ISingleTouchObserver, IUnboundSingleTouchObserver {
        private enum Message { Down, Up, Enter, Exit, Cancelled }

        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_Priority;
        [SerializeField] private bool m_TouchAnywhere;
        [SerializeField] private bool m_UseRendererBounds = true;
        [SerializeField] private bool m_UseUnboundTouches;
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Extents;

        [System.NonSerialized] private readonly Dictionary<Touch, bool> m_Touches = new Dictionary<Touch, bool>();

        // Camera: the camera the touches are seen through (unset: the main camera).
        public Camera Camera {
            get { return m_Camera ? m_Camera : Camera.main; }
            set { m_Camera = value; }
        }

        // Priority
        public int Priority {
            get {
                return m_Priority;
            }
            set {
                m_Priority = value;
                if (isActiveAndEnabled && TouchDispatcher.Instance) {
                    TouchDispatcher.Instance.Add(this, m_Priority, true);
                }
            }
        }

        // TouchAnywhere: every touch on the screen is inside.
        public bool TouchAnywhere {
            get { return m_TouchAnywhere; }
            set { m_TouchAnywhere = value; }
        }

        // UseRendererBounds: the area is the bounds of the renderers below it, else the box Center/Extents.
        public bool UseRendererBounds {
            get { return m_UseRendererBounds; }
            set { m_UseRendererBounds = value; }
        }

        // UseUnboundTouches: also takes the touches no observer has taken, when they begin or move inside.
        public bool UseUnboundTouches {
            get { return m_UseUnboundTouches; }
            set { m_UseUnboundTouches = value; }
        }

        // Center: of the box, in local space.
        public Vector3 Center {
            get { return m_Center; }
            set { m_Center = value; }
        }

        // Extents: of the box, in local space.
        public Vector3 Extents {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        // Bounds: in world space.
        public Bounds Bounds {
            get {
                if (m_UseRendererBounds) {
                    return RendererBounds;
                }
                Bounds local = LocalBounds;
                var bounds = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++) {
                    bounds.Encapsulate(transform.TransformPoint(Corner(local, i)));
                }
                return bounds;
            }
        }

        // LocalBounds: in the space of the area's transform.
        public Bounds LocalBounds {
            get {
                if (!m_UseRendererBounds) {
                    return new Bounds(m_Center, m_Extents * 2f);
                }
                Bounds world = RendererBounds;
                var bounds = new Bounds(transform.InverseTransformPoint(world.center), Vector3.zero);
                for (int i = 0; i < 8; i++) {
                    bounds.Encapsulate(transform.InverseTransformPoint(Corner(world, i)));
                }
                return bounds;
            }
        }

        // RendererBounds: the shown renderers below the area, or all of them when none is shown.
        private Bounds RendererBounds {
            get {
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                bool found = false;
                var bounds = new Bounds(transform.position, Vector3.zero);
                for (int pass = 0; pass < 2 && !found; pass++) {
                    foreach (Renderer renderer in renderers) {
                        if (pass == 0 && !renderer.enabled) {
                            continue;
                        }
                        if (found) {
                            bounds.Encapsulate(renderer.bounds);
                        } else {
                            bounds = renderer.bounds;
                            found = true;
                        }
                    }
                }
                return bounds;
            }
        }

        // IsShown: renderer bounds need a shown renderer to be touched.
        private bool IsShown {
            get {
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
                    if (renderer.enabled) {
                        return true;
                    }
                }
                return false;
            }
        }

        //-----------------------------------------------------------------------
        // ISingleTouchObserver

        // OnTouchBegan
        public bool OnTouchBegan(Touch touch) {
            if (!HitTest(touch)) {
                return false;
            }
            m_Touches[touch] = true;
            Notify(Message.Down, touch);
            return true;
        }

        // OnTouchMoved
        public void OnTouchMoved(Touch touch) {
            bool wasInside;
            if (!m_Touches.TryGetValue(touch, out wasInside)) {
                return;
            }
            bool inside = HitTest(touch);
            if (inside != wasInside) {
                m_Touches[touch] = inside;
                Notify(inside ? Message.Enter : Message.Exit, touch);
            }
        }

        // OnTouchEnded
        public void OnTouchEnded(Touch touch) {
            if (m_Touches.Remove(touch)) {
                Notify(Message.Up, touch);
            }
        }

        // OnTouchCancelled
        public void OnTouchCancelled(Touch touch) {
            if (m_Touches.Remove(touch)) {
                Notify(Message.Cancelled, touch);
            }
        }

        //-----------------------------------------------------------------------
        // IUnboundSingleTouchObserver

        // OnUnboundTouchBegan
        public bool OnUnboundTouchBegan(Touch touch) {
            return m_UseUnboundTouches && OnTouchBegan(touch);
        }

        // OnUnboundTouchMoved
        public bool OnUnboundTouchMoved(Touch touch) {
            return m_UseUnboundTouches && OnTouchBegan(touch);
        }

        // OnUnboundTouchEnded
        public bool OnUnboundTouchEnded(Touch touch) {
            return false;
        }

        // OnUnboundTouchCancelled
        public bool OnUnboundTouchCancelled(Touch touch) {
            return false;
        }

        //-----------------------------------------------------------------------

        // OnEnable
        private void OnEnable() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, m_Priority, true);
            }
        }

        // Start
        private void Start() {
            if (isActiveAndEnabled && TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, m_Priority, true);
            }
        }

        // OnDisable
        private void OnDisable() {
            m_Touches.Clear();
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Remove(this);
            }
        }

        // HitTest: the touch seen through the camera at the area's depth, inside the bounds in x and y.
        private bool HitTest(Touch touch) {
            if (m_TouchAnywhere) {
                return true;
            }
            Camera camera = Camera;
            if (!camera || m_UseRendererBounds && !IsShown) {
                return false;
            }
            Vector3 point = touch.Position.ScreenToWorldPoint(transform, camera);
            Bounds bounds = Bounds;
            return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y && point.y <= bounds.max.y;
        }

        // Notify
        private void Notify(Message message, Touch touch) {
            foreach (ITouchAreaObserver observer in GetComponents<ITouchAreaObserver>()) {
                switch (message) {
                case Message.Down:
                    observer.OnTouchDown(this, touch);
                    break;
                case Message.Up:
                    observer.OnTouchUp(this, touch);
                    break;
                case Message.Enter:
                    observer.OnTouchEnter(this, touch);
                    break;
                case Message.Exit:
                    observer.OnTouchExit(this, touch);
                    break;
                default:
                    observer.OnTouchCancelled(this, touch);
                    break;
                }
            }
        }

        // Corner
        private static Vector3 Corner(Bounds bounds, int i) {
            Vector3 min = bounds.min, max = bounds.max;
            return new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
    }
}
