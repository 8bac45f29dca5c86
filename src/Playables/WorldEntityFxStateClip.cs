using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables {
    [Serializable]
    public class WorldEntityFxStateClip : PlayableAsset, ITimelineClipAsset {
        /// <summary>
        /// FxState clips are never blended; the mixer relies on full weights.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.None;

        public WorldEntityFxStateBehaviour template = new WorldEntityFxStateBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            return ScriptPlayable<WorldEntityFxStateBehaviour>.Create(graph, template);
        }
    }
}
