// Replacement of the maker's framework (SagoDebug.Debug), written from the game's callers.
using UnityEngine;

namespace SagoDebug {
    public static class Debug {
        // LogWarning
        public static void LogWarning(object message, Object context) {
            UnityEngine.Debug.LogWarning(message, context);
        }

        // DrawCross: two lines of the given size crossing at the position.
        public static void DrawCross(Vector3 position, Color color, float size, float duration, bool depthTest) {
            var horizontal = new Vector3(0.5f * size, 0f, 0f);
            var vertical = new Vector3(0f, 0.5f * size, 0f);
            UnityEngine.Debug.DrawLine(position - horizontal, position + horizontal, color, duration);
            UnityEngine.Debug.DrawLine(position - vertical, position + vertical, color, duration);
        }
    }
}
