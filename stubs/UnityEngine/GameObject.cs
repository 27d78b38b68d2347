// Stand-in for UnityEngine.GameObject (plain replacement of the Unity engine's scene object).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroy, m_IsAsset;
        readonly Transform m_Transform;

        /// <summary>
        /// Any int is kept as the layer here; Unity accepts only 0 to 31 and logs an error for
        /// anything else.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy {
            get {
                for (var t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return !m_Destroyed && !m_Transform.root.gameObject.m_IsAsset;
            }
        }

        public void SetActive(bool value) {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public bool CompareTag(string t) {
            return tag == t;
        }

        // Components
        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() {
            return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            Collect(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list) {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.m_Children.ToArray()) Collect(child, includeInactive, list);
        }

        public T GetComponentInParent<T>() {
            for (var t = m_Transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null && t.gameObject.activeInHierarchy) return c;
            }
            return default(T);
        }

        // Messages
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            // Here the behaviours receive the message even while the object is inactive; Unity
            // does not send messages to inactive game objects.
            foreach (var c in m_Components.ToArray()) {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                received |= Engine.Invoke(c, methodName, value, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            SendMessage(methodName, null, options);
        }

        // Find
        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                foreach (var go in Engine.Roots())
                    if (go.activeInHierarchy) {
                        var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                        if (go.name == parts[0]) {
                            var t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
                            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                        }
                    }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
