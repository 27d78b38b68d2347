// Stand-in for Unity's runtime services: Time, Screen, Application, Debug, PlayerPrefs, layers, attributes, editor-only GUI.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Time {
        internal static int s_Frame;
        /// <summary>
        /// Every frame lasts exactly one sixtieth of a second and time is counted from frames,
        /// whereas Unity measures the real time that has elapsed.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float fixedDeltaTime { get { return 1f / 60f; } }
        public static float time { get { return (float)(s_Frame / 60.0); } }
        public static float fixedTime { get { return time; } }
        public static int frameCount { get { return s_Frame; } }
    }

    public static class Screen {
        /// <summary>
        /// The screen is always 1024 by 768, whereas Unity reports the actual size of the screen or
        /// window.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public static class Application {
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// This is always true, whereas Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static void Quit() {
            EngineHost.HasQuit = true;
        }

        public static void LoadLevel(string name) {
            Engine.LoadScene(name, false);
        }

        public static void LoadLevelAdditive(string name) {
            Engine.LoadScene(name, true);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name) {
            var op = new AsyncOperation { m_Scene = name };
            Engine.s_PendingLoads.Add(op);
            return op;
        }
    }

    public static class Resources {
        public static AsyncOperation UnloadUnusedAssets() {
            // Nothing is unloaded and the operation is done at once, whereas Unity unloads
            // unreferenced assets asynchronously.
            return new AsyncOperation { isDone = true };
        }
    }

    public static class Debug {
        public static void Log(object message) { EngineHost.Log(Convert.ToString(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { EngineHost.Log("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { EngineHost.Log("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception e) {
            EngineHost.Exceptions.Add(e);
            EngineHost.Log("Exception: " + e);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    public static class PlayerPrefs {
        /// <summary>
        /// Values are held only in memory and are lost when the process ends, whereas Unity saves
        /// them to persistent storage.
        /// </summary>
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static void DeleteAll() { s_Values.Clear(); }
    }

    public struct LayerMask {
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "SagoBiz.Parents" };
        public int value;

        public static int NameToLayer(string layerName) {
            return Array.IndexOf(s_Names, layerName);
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    // Editor-only drawing: no effect in the player.
    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class GUILayoutOption {
    }

    public class GUIStyle {
    }

    public class GUISkin {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    // Debug GUI: OnGUI is never called by the stand-in.
    public static class GUILayout {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] options) { return value; }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
    }

    // Attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class ContextMenuItemAttribute : Attribute { public ContextMenuItemAttribute(string name, string function) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}
