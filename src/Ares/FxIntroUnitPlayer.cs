/*
 * Intro for the player unit that keeps the FxIntro binding. It replaces Play and Despawn with
 * direct calls to PlayInternal and DespawnInternal. Each call first logs an info line naming the
 * effect and its bound viewer entity handle.
 */
using LansaLix.Ares.SharedSOs;
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxIntro Unit Player")]
    public class FxIntroUnitPlayer : FxIntro
    {
        public override void Despawn(bool isVisible = true)
        {
            Log.Info(LogGroups.Gameflow, String.Format("[VfxSystem] PlayerUnit IntroFx - Completed: {0} {1}",
                    this.DebugName, this.BoundViewerEntityHandle));

            DespawnInternal(isVisible);
        }

        public override void Play()
        {
            Log.Info(LogGroups.Gameflow, String.Format("[VfxSystem] PlayerUnit IntroFX - Playing: {0} {1}",
                    this.DebugName, this.BoundViewerEntityHandle));

            PlayInternal();
        }
    }
}
