// Stand-in for UnityEngine.Input: touches and mouse button 0 follow the host's simulated fingers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        class Finger {
            public int Id;
            public Vector2 Position, Previous;
            public bool Down, Up, Started;
        }

        static readonly List<Finger> s_Fingers = new List<Finger>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];
        static Vector3 s_MousePosition;

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButton(int button) {
            // Only button 0 is ever reported, and it is read from the first touch, whereas Unity
            // reads the real mouse buttons for every button index.
            return button == 0 && s_Touches.Length > 0 && s_Touches[0].phase != TouchPhase.Ended && s_Touches[0].phase != TouchPhase.Canceled;
        }

        public static bool GetMouseButtonDown(int button) {
            return button == 0 && s_Touches.Length > 0 && s_Touches[0].phase == TouchPhase.Began;
        }

        public static bool GetKeyDown(KeyCode key) {
            return s_KeysDown.Contains(key);
        }

        // Host side
        internal static void FingerDown(int id, Vector2 p) {
            s_Fingers.Add(new Finger { Id = id, Position = p, Previous = p, Down = true });
        }

        internal static void FingerMove(int id, Vector2 p) {
            var f = s_Fingers.LastOrDefault(x => x.Id == id);
            if (f != null) f.Position = p;
        }

        internal static void FingerUp(int id) {
            var f = s_Fingers.LastOrDefault(x => x.Id == id);
            if (f != null) f.Up = true;
        }

        internal static void PressKey(KeyCode key) {
            s_PendingKeys.Add(key);
        }

        internal static void BeginFrame() {
            s_KeysDown.Clear();
            s_KeysDown.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
            var list = new List<Touch>();
            foreach (var f in s_Fingers) {
                TouchPhase phase;
                if (!f.Started) phase = TouchPhase.Began;
                else if (f.Up) phase = TouchPhase.Ended;
                else if (f.Position != f.Previous) phase = TouchPhase.Moved;
                else phase = TouchPhase.Stationary;
                // A finger that moved and was lifted before this frame reports Moved now and Ended
                // only in the next frame, whereas Unity reports Ended in the frame the finger
                // lifts.
                if (f.Started && f.Up && f.Position != f.Previous) {
                    phase = TouchPhase.Moved;
                }
                list.Add(new Touch { fingerId = f.Id, position = f.Position, phase = phase });
                f.Previous = f.Position;
                f.Started = true;
            }
            s_Touches = list.ToArray();
            if (s_Touches.Length > 0) s_MousePosition = s_Touches[0].position;
        }

        internal static void EndFrame() {
            s_Fingers.RemoveAll(f => s_Touches.Any(t => t.fingerId == f.Id && t.phase == TouchPhase.Ended));
        }

        internal static void Clear() {
            s_Fingers.Clear();
            s_Touches = new Touch[0];
            s_KeysDown.Clear();
            s_PendingKeys.Clear();
        }
    }

    // Stand-in only (not Unity API): lets the host register scenes, step frames, move fingers and press keys.
    public static class EngineHost {
        public static System.Action<string> Log = System.Console.WriteLine;
        public static System.Action<string> SceneLoaded;
        public static readonly List<System.Exception> Exceptions = new List<System.Exception>();
        public static bool HasQuit { get; internal set; }

        public static void RegisterScene(string name, System.Action build) {
            Engine.s_Scenes[name] = build;
        }

        public static void MakeAsset(GameObject go) {
            go.m_IsAsset = true;
        }

        public static IEnumerable<GameObject> Roots() {
            return Engine.Roots();
        }

        public static void Step(int frames = 1) {
            for (int i = 0; i < frames && !HasQuit; i++) Engine.Step();
        }

        public static void Wait(float seconds) {
            Step(Mathf.RoundToInt(seconds * 60f));
        }

        public static void FingerDown(Vector2 p, int id = 0) { Input.FingerDown(id, p); }
        public static void FingerMove(Vector2 p, int id = 0) { Input.FingerMove(id, p); }
        public static void FingerUp(int id = 0) { Input.FingerUp(id); }
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        public static void Reset() {
            Engine.Clear();
            Exceptions.Clear();
            HasQuit = false;
            PlayerPrefs.DeleteAll();
        }
    }
}
