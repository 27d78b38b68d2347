// Stand-in for UnityEngine.Random (plain replacement of the Unity engine's type).
using System;

namespace UnityEngine {
    public static class Random {
        static readonly System.Random s_Random = new System.Random();

        public static float value { get { return (float)s_Random.NextDouble(); } }

        public static float Range(float min, float max) {
            return min + (max - min) * value;
        }

        // Max is exclusive; when max < min the result lies in (max, min], as in Unity.
        public static int Range(int min, int max) {
            if (min == max) {
                return min;
            }
            return min < max ? s_Random.Next(min, max) : s_Random.Next(max + 1, min + 1);
        }

        public static Vector2 insideUnitCircle {
            get {
                double angle = s_Random.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }
}
