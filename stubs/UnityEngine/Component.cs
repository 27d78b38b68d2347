// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (plain replacement of the Unity engine's scripts).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject m_GameObject;

        /// <summary>
        /// This returns the owner even after the component is destroyed, and transform does the
        /// same; Unity throws MissingReferenceException when either is read on a destroyed
        /// component.
        /// </summary>
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public new string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            m_GameObject.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            m_GameObject.SendMessage(methodName, null, options);
        }
    }

    public class Behaviour : Component {
        internal bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool m_Awoken, m_Started, m_EnabledCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Engine.PendingInvoke> m_Invokes = new List<Engine.PendingInvoke>();

        // Coroutines
        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName, object value = null) {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var c = StartCoroutine(routine);
            c.m_Name = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) routine.m_Done = true;
        }

        public void StopCoroutine(IEnumerator routine) {
            foreach (var c in m_Coroutines) if (c.m_Stack.Count > 0 && c.m_Stack[0] == routine) c.m_Done = true;
        }

        public void StopCoroutine(string methodName) {
            foreach (var c in m_Coroutines) if (c.m_Name == methodName) c.m_Done = true;
        }

        public void StopAllCoroutines() {
            foreach (var c in m_Coroutines) c.m_Done = true;
        }

        // Invoke
        public void Invoke(string methodName, float time) {
            m_Invokes.Add(new Engine.PendingInvoke { Name = methodName, At = Time.time + time });
        }

        public void CancelInvoke() {
            m_Invokes.Clear();
        }

        public void CancelInvoke(string methodName) {
            m_Invokes.RemoveAll(i => i.Name == methodName);
        }
    }
}
