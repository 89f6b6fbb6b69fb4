// Stand-in for Unity's ParticleSystem: settings (through modules that write back to the system), play state and the particle array set on it are kept; nothing is emitted or simulated.
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public class ParticleSystem : Component
    {
        private enum State { Unstarted, Playing, Paused, Stopped }

        private sealed class Runtime
        {
            public State state;
            public float playStart = Time.time;
            public float time;
            public Particle[] particles = new Particle[0];
        }

        private readonly Runtime run = new Runtime();

        internal float m_Duration = 5f;
        internal bool m_Loop = true;
        internal bool m_PlayOnAwake = true;
        internal MinMaxCurve m_StartLifetime = 5f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal ParticleSystemSimulationSpace m_SimulationSpace;
        internal int m_MaxParticles = 1000;
        internal bool m_EmissionEnabled = true;
        internal bool m_ShapeEnabled = true;
        internal float m_ShapeRadius = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool enableEmission { get => m_EmissionEnabled; set => m_EmissionEnabled = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float startLifetime { get => m_StartLifetime.constant; set => m_StartLifetime = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => m_SimulationSpace; set => m_SimulationSpace = value; }
        public float time { get => run.time; set => run.time = value; }

        public bool isPlaying
        {
            get
            {
                // A non-looping system counts as playing until its duration plus the longest start
                // lifetime has passed since Play, by the clock alone; Unity decides from its
                // simulated particles.
                bool running = m_Loop || Time.time - run.playStart < m_Duration + m_StartLifetime.constantMax;
                return running && (run.state == State.Playing || (run.state == State.Unstarted && m_PlayOnAwake));
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.run.state != State.Playing && ps.run.state != State.Paused)
                {
                    ps.run.playStart = Time.time;
                    ps.run.time = 0f;
                }
                ps.run.state = State.Playing;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.run.state = State.Stopped;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    ps.run.particles = new Particle[0];
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.run.particles = new Particle[0];
        }

        /// <summary>
        /// Same as isPlaying here, since no particles are emitted; in Unity a stopped system stays
        /// alive while its particles remain.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(ps => ps.isPlaying);

        /// <summary>
        /// Only sets the time and pauses, and fixedTimeStep is ignored; Unity also advances the
        /// particles by t.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.run.time = restart ? t : ps.run.time + t;
                ps.run.state = State.Paused;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, run.particles.Length);
            System.Array.Copy(run.particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            size = Mathf.Clamp(size, 0, Mathf.Min(particles.Length, m_MaxParticles));
            run.particles = particles.Take(size).ToArray();
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constantMax = constant;
            }

            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set => constantMin = constantMax = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = colorMax = color;
                gradient = null;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }

            public Color color
            {
                get => colorMax;
                set => colorMin = colorMax = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.m_ShapeEnabled; set => ps.m_ShapeEnabled = value; }
            public float radius { get => ps.m_ShapeRadius; set => ps.m_ShapeRadius = value; }
        }
    }
}
