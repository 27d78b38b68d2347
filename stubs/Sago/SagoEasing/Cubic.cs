// Replacement of the maker's framework (SagoEasing.Cubic), written from the game's callers.
using UnityEngine;

namespace SagoEasing {
    public static class Cubic {
        // EaseInOut
        public static Vector3 EaseInOut(Vector3 from, Vector3 to, float t) {
            t = Mathf.Clamp01(t);
            float u = t < 0.5f ? 4f * t * t * t : 1f - 0.5f * Mathf.Pow(2f - 2f * t, 3f);
            return from + (to - from) * u;
        }
    }
}
