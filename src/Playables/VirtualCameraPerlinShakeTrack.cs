/*
 * A Timeline track that sets a Cinemachine perlin noise component's amplitude and frequency gains
 * from clips. Each clip only stores the two gains in a behaviour template. Each frame the track's
 * mixer reads every clip input, sums the gains by weight, and fills any missing weight with the
 * gains found on the component when it was bound.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[System.Serializable]
public class VirtualCameraPerlinShakeBehaviour : PlayableBehaviour
{
    public float m_AmplitudeGain;
    public float m_FrequencyGain;
}

[System.Serializable]
public class VirtualCameraPerlinShakeClip : PlayableAsset, ITimelineClipAsset
{
    /// <summary>
    /// Blending lets overlapping clips cross-fade, so input weights can overlap and sum.
    /// </summary>
    public ClipCaps clipCaps => ClipCaps.Blending;

    public VirtualCameraPerlinShakeBehaviour template = new VirtualCameraPerlinShakeBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<VirtualCameraPerlinShakeBehaviour>.Create(graph, template);
    }
}

/// <summary>
/// Drives the bound Cinemachine perlin noise with the weighted sum of the clips under the
/// playhead; outside any clip the values it found are restored.
/// </summary>
[TrackColor(0.45f, 0.75f, 0.9f)]
[TrackClipType(typeof(VirtualCameraPerlinShakeClip))]
[TrackBindingType(typeof(Cinemachine.CinemachineBasicMultiChannelPerlin))]
public class VirtualCameraPerlinShakeTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<VirtualCameraPerlinShakeMixerBehaviour>.Create(graph, inputCount);
    }
}

public class VirtualCameraPerlinShakeMixerBehaviour : PlayableBehaviour
{
    private Cinemachine.CinemachineBasicMultiChannelPerlin trackBinding;
    private float defaultAmplitudeGain;
    private float defaultFrequencyGain;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var perlin = playerData as Cinemachine.CinemachineBasicMultiChannelPerlin;
        if (perlin == null)
        {
            return;
        }

        // Defaults are captured only when the binding changes, not every frame, because the mixer
        // itself overwrites the component's gains.
        if (trackBinding != perlin)
        {
            trackBinding = perlin;
            defaultAmplitudeGain = perlin.m_AmplitudeGain;
            defaultFrequencyGain = perlin.m_FrequencyGain;
        }

        // Example: one clip at weight 0.6 with amplitude 3, over a default of 1, gives 1.8 + 1 ×
        // 0.4 = 2.2. Once the weights sum to 1 or more, the defaults drop out entirely.
        float amplitude = 0f;
        float frequency = 0f;
        float totalWeight = 0f;
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float weight = playable.GetInputWeight(i);
            var input = (ScriptPlayable<VirtualCameraPerlinShakeBehaviour>)playable.GetInput(i);
            VirtualCameraPerlinShakeBehaviour behaviour = input.GetBehaviour();
            amplitude += behaviour.m_AmplitudeGain * weight;
            frequency += behaviour.m_FrequencyGain * weight;
            totalWeight += weight;
        }

        perlin.m_AmplitudeGain = amplitude + (defaultAmplitudeGain * (1f - Mathf.Clamp01(totalWeight)));
        perlin.m_FrequencyGain = frequency + (defaultFrequencyGain * (1f - Mathf.Clamp01(totalWeight)));
    }

    /// <summary>
    /// Writes the captured gains back when the graph is torn down, so the component does not keep
    /// the last shaken values.
    /// </summary>
    public override void OnPlayableDestroy(Playable playable)
    {
        if (trackBinding != null)
        {
            trackBinding.m_AmplitudeGain = defaultAmplitudeGain;
            trackBinding.m_FrequencyGain = defaultFrequencyGain;
        }
    }
}
