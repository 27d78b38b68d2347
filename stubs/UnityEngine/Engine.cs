// Stand-in for the Unity engine's player loop: object registry, script messages, scene loading, frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    internal static class Engine {
        internal class PendingInvoke {
            public string Name;
            public float At;
        }

        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<List<Component>> s_LoadQueues = new List<List<Component>>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static readonly List<AsyncOperation> s_PendingLoads = new List<AsyncOperation>();

        // Registry
        internal static void Register(GameObject go) {
            s_Roots.Add(go);
        }

        internal static IEnumerable<GameObject> Roots() {
            return s_Roots.Where(g => !g.m_Destroyed && !g.m_IsAsset).ToArray();
        }

        internal static IEnumerable<GameObject> AllGameObjects() {
            var list = new List<GameObject>();
            foreach (var r in Roots()) Walk(r.transform, list);
            return list;
        }

        static void Walk(Transform t, List<GameObject> list) {
            list.Add(t.gameObject);
            foreach (var c in t.m_Children) Walk(c, list);
        }

        internal static void ParentChanged(GameObject go, bool wasRoot) {
            bool isRoot = go.transform.parent == null;
            if (wasRoot && !isRoot) s_Roots.Remove(go);
            if (!wasRoot && isRoot) s_Roots.Add(go);
        }

        // Messages
        internal static MethodInfo FindMethod(Type type, string name, int maxArgs) {
            string key = type.FullName + "." + name + maxArgs;
            if (s_Methods.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= maxArgs && !m.IsGenericMethod);
            s_Methods[key] = found;
            return found;
        }

        internal static bool Invoke(Component c, string name, object arg = null, bool withArg = false) {
            var m = FindMethod(c.GetType(), name, withArg ? 1 : 0);
            if (m == null) return false;
            try {
                var result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // Lifecycle
        internal static void ComponentAdded(Component c) {
            if (s_LoadQueues.Count > 0) s_LoadQueues[s_LoadQueues.Count - 1].Add(c);
            else Awaken(c);
        }

        static void Awaken(Component c) {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
            mb.m_Awoken = true;
            s_PendingStart.Add(mb);
            Invoke(mb, "Awake");
            if (mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) CallEnable(mb);
        }

        static void CallEnable(MonoBehaviour mb) {
            if (mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = true;
            Invoke(mb, "OnEnable");
        }

        static void CallDisable(MonoBehaviour mb) {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Invoke(mb, "OnDisable");
        }

        internal static void BeginLoad() {
            s_LoadQueues.Add(new List<Component>());
        }

        internal static void EndLoad() {
            var queue = s_LoadQueues[s_LoadQueues.Count - 1];
            s_LoadQueues.RemoveAt(s_LoadQueues.Count - 1);
            foreach (var c in queue) Awaken(c);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive) {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) {
                if (now) {
                    if (!mb.gameObject.activeInHierarchy) continue;
                    if (!mb.m_Awoken) Awaken(mb);
                    else if (mb.m_Enabled) CallEnable(mb);
                } else if (mb.m_Awoken) {
                    CallDisable(mb);
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void EnabledChanged(Behaviour b) {
            var mb = b as MonoBehaviour;
            if (mb == null || !mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_Enabled) CallEnable(mb);
            else CallDisable(mb);
        }

        // Destroy
        internal static void Destroy(Object obj, float t) {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj) {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go) {
                foreach (var child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_Components.ToArray()) DestroyNow(c);
                go.m_Destroyed = true;
                var p = go.transform.parent;
                if (p != null) p.m_Children.Remove(go.transform);
                s_Roots.Remove(go);
            } else if (obj is Component c) {
                if (c is MonoBehaviour mb && mb.m_Awoken) {
                    CallDisable(mb);
                    mb.m_Destroyed = true;
                    mb.m_Coroutines.Clear();
                    Invoke(mb, "OnDestroy");
                }
                c.m_Destroyed = true;
                c.gameObject.m_Components.Remove(c);
            } else {
                obj.m_Destroyed = true;
            }
        }

        // Scenes
        internal static void LoadScene(string name, bool additive) {
            if (!s_Scenes.TryGetValue(name, out var build)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // The old roots are destroyed and the new scene is built before this returns. Unity's
            // SceneManager.LoadScene finishes the load in the next frame, so in Unity the old
            // scene still runs until then.
            if (!additive)
                foreach (var r in Roots()) if (!r.m_DontDestroy) DestroyNow(r);
            EngineHost.SceneLoaded?.Invoke(name);
            BeginLoad();
            try {
                build();
            } finally {
                EndLoad();
            }
        }

        // Instantiate
        internal static Object Clone(Object original, Transform parent) {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            BeginLoad();
            GameObject copy;
            try {
                copy = CloneTree(src, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
                copy.name = src.name + "(Clone)";
                var t = copy.transform;
                if (parent != null) {
                    t.SetParent(parent, false);
                } else {
                    t.position = src.transform.position;
                    t.rotation = src.transform.rotation;
                }
            } finally {
                EndLoad();
            }
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.m_Components) {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
                ComponentAdded(copy);
            }
            foreach (var child in src.transform.m_Children) CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map) {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && t.Assembly != typeof(Engine).Assembly) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
                }
        }

        static object CopyValue(object v, Type type, Dictionary<Object, Object> map) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a) {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), null, map), i);
                return copy;
            }
            var vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) list.Add(CopyValue(e, null, map));
                return list;
            }
            if (vt.IsClass && vt != typeof(string) && vt.IsSerializable && !typeof(Delegate).IsAssignableFrom(vt)) {
                var copy = Activator.CreateInstance(vt, true);
                CopyFields(v, copy, vt, map);
                return copy;
            }
            // Values that reach here unchanged, such as delegates or instances of classes not
            // marked Serializable, end up shared between the original and the clone. Unity does
            // not serialize such fields, so in Unity the clone keeps the field's initial value
            // instead.
            return v;
        }

        // Frames
        static IEnumerable<MonoBehaviour> Running() {
            var list = new List<MonoBehaviour>();
            foreach (var go in AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.m_Components)
                        if (c is MonoBehaviour mb && mb.m_Awoken) list.Add(mb);
            return list;
        }

        static void RunStarts() {
            while (s_PendingStart.Count > 0) {
                var starts = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var mb in starts) {
                    if (mb.m_Destroyed) continue;
                    if (!mb.isActiveAndEnabled) {
                        s_Deferred.Add(mb);
                        continue;
                    }
                    mb.m_Started = true;
                    Invoke(mb, "Start");
                }
            }
            s_PendingStart.AddRange(s_Deferred);
            s_Deferred.Clear();
        }

        static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();

        /// <summary>
        /// Only FixedUpdate, Update and LateUpdate are sent as per-frame messages in this stub;
        /// Unity also sends others each frame, such as OnGUI and the rendering callbacks.
        /// </summary>
        static void Phase(string message) {
            foreach (var mb in Running())
                if (mb.m_Started && mb.isActiveAndEnabled) Invoke(mb, message);
        }

        internal static void Step() {
            Time.s_Frame++;
            foreach (var op in s_PendingLoads.ToArray()) {
                s_PendingLoads.Remove(op);
                // Each pending load is built additively here and destroys no roots; in Unity, an
                // asynchronous load in single mode unloads the scenes that are already open.
                LoadScene(op.m_Scene, true);
                op.isDone = true;
            }
            Input.BeginFrame();
            RunStarts();
            // FixedUpdate runs exactly once per Step here; Unity runs it zero or more times per
            // frame, depending on the fixed timestep and the elapsed time.
            Phase("FixedUpdate");
            Physics2D.Step();
            RunStarts();
            Phase("Update");
            foreach (var mb in Running()) {
                foreach (var inv in mb.m_Invokes.ToArray()) {
                    if (inv.At > Time.time + 1e-4f || !mb.m_Invokes.Contains(inv)) continue;
                    mb.m_Invokes.Remove(inv);
                    Invoke(mb, inv.Name);
                }
                foreach (var co in mb.m_Coroutines.ToArray()) {
                    if (!co.m_Done && co.CanResume()) co.Step();
                }
                mb.m_Coroutines.RemoveAll(co => co.m_Done);
            }
            Phase("LateUpdate");
            foreach (var d in s_DestroyQueue.ToArray())
                if (d.Value <= Time.time + 1e-4f) {
                    s_DestroyQueue.Remove(d);
                    DestroyNow(d.Key);
                }
            Input.EndFrame();
        }

        internal static void Clear() {
            foreach (var r in s_Roots.OrderBy(r => r.m_DontDestroy).ToArray()) DestroyNow(r);
            s_Roots.Clear();
            s_DestroyQueue.Clear();
            s_PendingStart.Clear();
            s_PendingLoads.Clear();
            Time.s_Frame = 0;
            Input.Clear();
        }
    }
}
