// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer: keep play state and settings;
// no particle is ever made, so GetParticles finds none.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard = 0, Mesh = 4 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

    // As in Unity, a particle system comes with its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;

        public bool isPlaying { get; private set; }
        public int maxParticles { get; set; } = 1000;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        public EmissionModule emission => new EmissionModule(this);

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public bool IsAlive(bool withChildren = true) { return isPlaying; }
        public int GetParticles(Particle[] particles) { return 0; }

        // A handle on the system's emission settings, as in Unity: a copy changes the system.
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 rotation3D { get; set; }
            public Color32 startColor { get; set; }
            public Vector3 startSize3D { get; set; }

            public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
            public Vector3 GetCurrentSize3D(ParticleSystem system) { return startSize3D; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
        public ParticleSystemRenderMode renderMode { get; set; }
    }
}
