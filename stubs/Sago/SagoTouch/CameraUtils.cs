// Replacement of the maker's framework (SagoTouch.CameraUtils), written from the game's callers.
using UnityEngine;

namespace SagoTouch {
    public static class CameraUtils {
        // ScreenToWorldPoint: the world point under a screen point, at the depth of the transform (camera null: the main camera).
        public static Vector3 ScreenToWorldPoint(this Vector2 screenPoint, Transform transform, Camera camera = null) {
            if (camera == null) {
                camera = Camera.main;
            }
            float depth = transform.position.z - camera.transform.position.z;
            Vector3 point = camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            point.z = transform.position.z;
            return point;
        }
    }
}
