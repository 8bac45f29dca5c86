/*
 * Wraps a Unity ParticleSystem so that reads of isPlaying and time pass through the shared replay
 * from ReplayHelper.Replay. Each getter reads the live value and hands it, with a per-instance
 * previous value, by reference to a replay call, then returns whatever that call leaves in it.
 * Play, Clear, Stop, the time setter and the module accessors go straight to the wrapped system.
 * An extension method wraps a whole array, one wrapper per element.
 */
namespace LansaLix.ReplaySystem
{
    using UnityEngine;

    public sealed class ReplayParticleSystem
    {
        private ParticleSystem particleSystem;

        /// <summary>
        /// Both fields are passed by reference on every isPlaying or time read, and the debug
        /// properties read them back during full playback.
        /// </summary>
        private bool isPlayingPrev;
        private float timePrev; 

        public ReplayParticleSystem(ParticleSystem particleSystem)
        {
            this.particleSystem = particleSystem;
        }

        public GameObject gameObject => particleSystem.gameObject;

        public ParticleSystem.MainModule main => particleSystem.main;
        public ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime => particleSystem.velocityOverLifetime;

        public void Play()
        {
            particleSystem.Play();
        }

        public void Clear()
        {
            particleSystem.Clear();
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            particleSystem.Stop(withChildren, stopBehavior);
        }

        /// <summary>
        /// During full playback this returns the value last stored in isPlayingPrev, otherwise the
        /// live flag, and it makes no replay record or playback call.
        /// </summary>
        public bool isPlayingDebug => ReplayHelper.Replay.IsPlayingFull() ? isPlayingPrev : particleSystem.isPlaying;

        public float timeDebug => ReplayHelper.Replay.IsPlayingFull() ? timePrev : particleSystem.time;

        public bool isPlaying
        {
            get
            {
                // The live value is read first and may be replaced by the replay call before it is
                // returned.
                bool isPlayingNew = particleSystem.isPlaying;
                ReplayHelper.Replay.RecPlayParticleSystemIsPlaying(ref isPlayingNew, ref isPlayingPrev);
                return isPlayingNew;
            }
        }

        public float time
        {
            get
            {
                float timeNew = particleSystem.time;
                ReplayHelper.Replay.RecPlayParticleSystemTime(ref timeNew, ref timePrev);
                return timeNew;
            }
            set
            {
                // The setter makes no replay call; only reads go through the replay.
                particleSystem.time = value;
            }
        }
    }

    public static class ReplayParticleSystemExtensions
    {
        public static ReplayParticleSystem[] ToReplayParticleSystems(this ParticleSystem[] particleSystems)
        {
            // A null array gives null and an empty array gives an empty array.
            if (particleSystems == null)
            {
                return null;
            }

            ReplayParticleSystem[] replayParticleSystems = new ReplayParticleSystem[particleSystems.Length];
            for (int i = 0; i < replayParticleSystems.Length; i++)
            {
                replayParticleSystems[i] = new ReplayParticleSystem(particleSystems[i]);
            }
            return replayParticleSystems;
        }
    }
}
