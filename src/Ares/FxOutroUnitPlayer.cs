/*
 * Player-unit outro that adds logging and the director's stopped handler around the base FxOutro
 * behaviour. Play subscribes OnDespawnPlayableDirectorStopped before the base play starts, and
 * Despawn unsubscribes it before the base despawn.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxOutro Unit Player")]
    public class FxOutroUnitPlayer : FxOutro
    {
        public override void Despawn(bool isVisible = true)
        {
            Log.Info(LogGroups.Gameflow,$"[VfxSystem] PlayerUnit OutroFX (IsDeathOutro: {IsDeathOutro}) - Completed {DebugName}: {BoundViewerEntityHandle}");
            var director = GetValidDirector();
            if (director != null)
            {
                // Unsubscribing first keeps the stopped handler from running during the base
                // despawn.
                director.stopped -= OnDespawnPlayableDirectorStopped;
            }

            base.Despawn(isVisible);
        }

        public override void Play()
        {
            Log.Info(LogGroups.Gameflow,$"[VfxSystem] PlayerUnit OutroFX (IsDeathOutro: {IsDeathOutro}) - Playing {DebugName}: {BoundViewerEntityHandle}");
            var director = GetValidDirector();
            if (director != null)
            {
                // Subscribing before base.Play means the handler is in place when playback starts.
                director.stopped += OnDespawnPlayableDirectorStopped;
            }

            base.Play();
        }
    }
}
