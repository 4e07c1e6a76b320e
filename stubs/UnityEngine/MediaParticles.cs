// Stand-in for the game engine (UnityEngine): particle systems as plain settings that emit nothing. Not the engine.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2 }
    public enum ParticleSystemRenderMode { Billboard }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public MainModule main = new MainModule();
        public EmissionModule emission = new EmissionModule();
        public ShapeModule shape = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
        /// <summary>
        /// Does nothing here; Unity stops emission and, with StopEmittingAndClear, removes the live
        /// particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

        public class MainModule
        {
            public float duration = 5f, gravityModifier;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
        }
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f, rateOverDistance;
            /// <summary>
            /// Bursts are discarded here; Unity stores them on the module.
            /// </summary>
            public void SetBursts(Burst[] value) { }
        }
        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float radius = 1f;
            public Vector3 rotation, scale = Vector3.one;
        }
        public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }
        public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size; }

        public struct MinMaxCurve
        {
            /// <summary>
            /// Both constructors drop their arguments, so every curve is default here; Unity keeps
            /// the constants or the curve.
            /// </summary>
            public MinMaxCurve(float constantMin, float constantMax) { }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }
        public struct MinMaxGradient
        {
            public static implicit operator MinMaxGradient(Color color) => default;
            public static implicit operator MinMaxGradient(Gradient gradient) => default;
        }
        public struct Burst
        {
            public Burst(float _time, short _count) { }
        }
    }

    public class ParticleSystemRenderer : Renderer { public ParticleSystemRenderMode renderMode; }
}
