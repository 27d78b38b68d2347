// Stand-in for UnityEngine.Object (plain replacement of the Unity engine's base object): destroyed objects equal null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        static int s_NextId;
        internal bool m_Destroyed;
        readonly int m_Id = ++s_NextId;

        public string name { get; set; }

        public static implicit operator bool(Object o) {
            return !ReferenceEquals(o, null) && !o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return other is Object o ? this == o : other == null && !this;
        }

        public override int GetHashCode() {
            return m_Id;
        }

        public override string ToString() {
            return string.Format("{0} ({1})", name, GetType().FullName);
        }

        // Destroy
        public static void Destroy(Object obj, float t = 0f) {
            if (obj) Engine.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) {
            if (obj) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object obj) {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) go.transform.root.gameObject.m_DontDestroy = true;
        }

        // Instantiate
        public static T Instantiate<T>(T original) where T : Object {
            return (T)Engine.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Engine.Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var clone = (T)Engine.Clone(original, null);
            var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static Object Instantiate(Object original) {
            return Engine.Clone(original, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Instantiate<Object>(original, position, rotation);
        }

        // Find
        public static T FindObjectOfType<T>() where T : Object {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static Object FindObjectOfType(Type type) {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach (var go in Engine.AllGameObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
            }
            // An array of the type asked for, as Unity's is (callers cast it with 'as T[]').
            var result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject {
            // Neither Awake nor OnEnable is called on the new instance, whereas Unity's
            // CreateInstance calls both.
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = "";
            return o;
        }
    }
}
