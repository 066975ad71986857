// Stands in for Unity's UnityEngine.ParticleSystem: holds the play state and the main module's settings; emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Holds only a constant, unlike Unity's MinMaxCurve, which can also hold curves or two
        /// constants chosen by a mode.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // Like Unity's, a handle: setting a member on a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.m_Duration; } set { system.m_Duration = value; } }
            public bool loop { get { return system.m_Loop; } set { system.m_Loop = value; } }
            public MinMaxCurve startDelay { get { return system.m_StartDelay; } set { system.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return system.m_StartLifetime; } set { system.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return system.m_StartSpeed; } set { system.m_StartSpeed = value; } }
            public float simulationSpeed { get { return system.m_SimulationSpeed; } set { system.m_SimulationSpeed = value; } }
        }

        // Unity's defaults for a new system.
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private MinMaxCurve m_StartDelay = 0f;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_StartSpeed = 5f;
        private float m_SimulationSpeed = 1f;
        private bool m_Playing;
        private bool m_Paused;

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return m_Playing; } }
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }

        /// <summary>
        /// Only sets flags and simulates nothing, so isPlaying stays true until Stop or Pause;
        /// Unity's non-looping system stops by itself once its particles are gone.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) { system.m_Playing = true; system.m_Paused = false; }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) { system.m_Playing = false; system.m_Paused = true; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren)) { system.m_Playing = false; system.m_Paused = false; }
        }

        // As in Unity, withChildren reaches the systems below this one (this one included).
        private ParticleSystem[] Systems(bool withChildren)
        {
            if (withChildren && gameObject != null) return GetComponentsInChildren<ParticleSystem>(true);
            return new[] { this };
        }
    }
}
