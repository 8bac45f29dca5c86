using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables {
    /// The playable track for world entity FxStates
    ///
    /// Whenever a clip with an activated FxState starts, this track will ensure that any preceding clips also get their FxState activated.
    /// This works because none of the tracks in the timeline are blended by other tracks or time scaled.
    ///
    /// The mixer also doesn't need to roll back a deactivated state when moving backwards through the timeline.
    /// This is because FxState clips all have a clip in-point of 0.  So moving backwards in time through the clips will also be moving to clips
    /// that at that moved-to time are deactivated thanks to this track also evaluating preceding clips in the past atop of the activated clip at
    /// the playhead.
    ///
    /// For the performance conscious, we can avoid some of the overhead of this track by setting a default state when the playable asset
    /// is initially created.  This allows us to clear out all of the clips that are manipulated by the mixer because they have the default
    /// state.  This allows they timeline to start evaluation at the first clip with a meaningful state change - rather than having to evaluate
    /// every single clip in the playable asset every frame just to sort out which state to leave activated.
    [TrackColor(0.9339623f, 0.8873202f, 0.4449537f)]
    [TrackClipType(typeof(WorldEntityFxStateClip))]
    [TrackBindingType(typeof(WorldEntityFxStateController))]
    public class WorldEntityFxStateTrack : TrackAsset {
        /// <summary>
        /// Each clip on this track becomes one mixer input, and the mixer needs every input to
        /// catch clips the playhead skipped over. The binding is not passed in here; the mixer
        /// reads it from the output at play time or from the player data on each frame.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            return ScriptPlayable<WorldEntityFxStateMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
