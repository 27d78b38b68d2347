// Stand-in for UnityEngine.AnimationCurve (plain replacement of the Unity engine's type).
using System;

namespace UnityEngine {
    public class AnimationCurve {
        Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            // When timeStart equals timeEnd this stub still makes two keys with a flat tangent, so
            // any later time evaluates to valueEnd, whereas Unity returns a single-key curve that
            // stays at valueStart.
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, tangent, tangent), new Keyframe(timeEnd, valueEnd, tangent, tangent));
        }

        // Cubic Hermite between the two keys around time, held flat before the first and after the last key.
        public float Evaluate(float time) {
            if (keys.Length == 0) {
                return 0f;
            }
            if (time <= keys[0].time) {
                return keys[0].value;
            }
            int i = 1;
            while (i < keys.Length && keys[i].time < time) {
                i++;
            }
            if (i == keys.Length) {
                return keys[i - 1].value;
            }
            Keyframe k0 = keys[i - 1];
            Keyframe k1 = keys[i];
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
