using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[System.Serializable]
public class VirtualCameraPerlinShakeBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Per-clip shake values. Blending clip caps let overlapping clips mix these values.
    /// </summary>
    public float m_AmplitudeGain;
    public float m_FrequencyGain;
}

[System.Serializable]
public class VirtualCameraPerlinShakeClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps => ClipCaps.Blending;

    public VirtualCameraPerlinShakeBehaviour template = new VirtualCameraPerlinShakeBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // Timeline clones the template, so each clip instance gets its own copy of the values.
        var playable = ScriptPlayable<VirtualCameraPerlinShakeBehaviour>.Create(graph, template);
        return playable;
    }
}
