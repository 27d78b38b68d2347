// Stand-in for Unity's particle system: particles are counted and kept (position, velocity, life), not drawn.
using System.Collections.Generic;

namespace UnityEngine {
    public class ParticleSystem : Component {
        public struct Particle {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public float startSize { get; set; }
            public float remainingLifetime { get; set; }
            public Color color { get; set; }
        }

        readonly List<Particle> m_Particles = new List<Particle>();

        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public int particleCount { get { return m_Particles.Count; } }

        public void Play() { isPlaying = true; }
        /// <summary>
        /// The time t is ignored, so particles neither move nor age and only restart has an effect,
        /// whereas Unity advances the system by t seconds.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { if (restart) m_Particles.Clear(); }

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color color) {
            m_Particles.Add(new Particle { position = position, velocity = velocity, startSize = size, remainingLifetime = lifetime, color = color });
        }

        public int GetParticles(Particle[] particles) {
            int n = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size) {
            m_Particles.Clear();
            for (int i = 0; i < size; i++) m_Particles.Add(particles[i]);
        }
    }

    public class ParticleSystemRenderer : Renderer {
        public Mesh mesh { get; set; }
    }
}
