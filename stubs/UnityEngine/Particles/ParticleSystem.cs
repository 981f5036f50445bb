// Stand-in for UnityEngine ParticleSystem: it keeps its playing state and the module settings set through main, emission and shape; no particles exist.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private Color startColor = Color.white;
        [SerializeField] private float rateOverTime = 10f;
        [SerializeField] private float rateOverDistance;
        [SerializeField] private float shapeRadius = 1f;
        [SerializeField] private Vector3 shapeRotation;
        [SerializeField] private Vector3 shapeScale = Vector3.one;

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value.color; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value.constant; }
            }

            public MinMaxCurve rateOverDistance
            {
                get { return system.rateOverDistance; }
                set { system.rateOverDistance = value.constant; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius
            {
                get { return system.shapeRadius; }
                set { system.shapeRadius = value; }
            }

            public Vector3 rotation
            {
                get { return system.shapeRotation; }
                set { system.shapeRotation = value; }
            }

            public Vector3 scale
            {
                get { return system.shapeScale; }
                set { system.shapeScale = value; }
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }

            public bool applyShapeToPosition { get; set; }
        }

        /// <summary>
        /// Starts false and only Play sets it, unlike Unity, where a system set to play on awake is
        /// playing once its scene starts.
        /// </summary>
        public bool isPlaying { get; private set; }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Affected(withChildren))
            {
                system.isPlaying = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored; with no particles there is nothing to clear.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Affected(withChildren))
            {
                system.isPlaying = false;
            }
        }

        /// <summary>
        /// Emits nothing, unlike Unity, which spawns count particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
        }

        private ParticleSystem[] Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
    }
}
