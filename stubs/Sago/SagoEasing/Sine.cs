// Replacement of the maker's framework (SagoEasing.Sine), written from the game's callers.
using UnityEngine;

namespace SagoEasing {
    public static class Sine {
        // EaseOut
        public static Vector3 EaseOut(Vector3 from, Vector3 to, float t) {
            return from + (to - from) * Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f);
        }

        // EaseInOut
        public static float EaseInOut(float from, float to, float t) {
            return from + (to - from) * 0.5f * (1f - Mathf.Cos(Mathf.Clamp01(t) * Mathf.PI));
        }
    }
}
