// Stand-in for the engine (UnityEngine): ParticleSystem and its modules (data only, no simulation)
namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public partial class ParticleSystem : Component
    {
        // Module values live here so that the module structs write through (as in the engine).
        internal MinMaxGradient startColor = new MinMaxGradient(Color.white), colOverLife = new MinMaxGradient(Color.white), colBySpeed = new MinMaxGradient(Color.white);
        internal MinMaxCurve startSize = 1f, rotationZ = 0f;
        internal float simulationSpeed_ = 1f, rotationZMultiplier = 1f;
        internal bool colorOverLifetimeOn, colorBySpeedOn, shapeOn = true, rotationOn, playing;
        internal ParticleSystemScalingMode scalingMode_ = ParticleSystemScalingMode.Local;
        internal ParticleSystemSimulationSpace simulationSpace_;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        public void Play(bool withChildren) { playing = true; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored here. In Unity, StopEmittingAndClear also removes live
        /// particles, which this stub never has.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = false;
        }

        public partial struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public float simulationSpeed { get => ps.simulationSpeed_; set => ps.simulationSpeed_ = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.scalingMode_; set => ps.scalingMode_ = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace_; set => ps.simulationSpace_ = value; }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.shapeOn; set => ps.shapeOn = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.colorOverLifetimeOn; set => ps.colorOverLifetimeOn = value; }
            public MinMaxGradient color { get => ps.colOverLife; set => ps.colOverLife = value; }
        }

        public partial struct ColorBySpeedModule
        {
            readonly ParticleSystem ps;
            internal ColorBySpeedModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.colorBySpeedOn; set => ps.colorBySpeedOn = value; }
            public MinMaxGradient color { get => ps.colBySpeed; set => ps.colBySpeed = value; }
        }

        public partial struct RotationOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.rotationOn; set => ps.rotationOn = value; }
            public MinMaxCurve z { get => ps.rotationZ; set => ps.rotationZ = value; }
            public float zMultiplier { get => ps.rotationZMultiplier; set => ps.rotationZMultiplier = value; }
        }

        public partial struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMin = gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMin = gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public partial struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; }

            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
