// Replacement of the maker's framework (SagoEasing.Exponential), written from the game's callers.
using UnityEngine;

namespace SagoEasing {
    public static class Exponential {
        // EaseIn
        public static float EaseIn(float from, float to, float t) {
            t = Mathf.Clamp01(t);
            float u = t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            return from + (to - from) * u;
        }

        // EaseOut
        public static Vector3 EaseOut(Vector3 from, Vector3 to, float t) {
            t = Mathf.Clamp01(t);
            float u = t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            return from + (to - from) * u;
        }
    }
}
