/*
 * Tweens the local scale of the bound transform, and provides the progress helper that all the
 * tween tracks share. Each clip evaluates its own scale from its start value, end value and
 * curve-shaped progress. The mixer sums these by input weight and fills the weight left over with
 * the scale the transform had when first seen, so the scale eases back to it as clips fade out.
 * That scale is remembered per binding and written back when the graph destroys the mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[System.Serializable]
public class TransformScaleTweenBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Local scale at the clip's start and end; the curve maps clip progress (0 to 1) to the
    /// blend between them.
    /// </summary>
    public Vector3 startScale = Vector3.one;
    public Vector3 endScale = Vector3.one;
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Unclamped, so curve values outside 0..1 push the scale past the start or end value.
    /// </summary>
    public Vector3 Evaluate(Playable playable)
    {
        return Vector3.LerpUnclamped(startScale, endScale, TweenUtil.Progress(playable, curve));
    }
}

[System.Serializable]
public class TransformScaleTweenClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps => ClipCaps.Blending;

    /// <summary>
    /// Each playable made from this clip receives a clone of this template.
    /// </summary>
    public TransformScaleTweenBehaviour template = new TransformScaleTweenBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<TransformScaleTweenBehaviour>.Create(graph, template);
    }
}

/// <summary>
/// Tweens the local scale of the bound transform; outside any clip the scale it had is kept.
/// </summary>
[TrackColor(0.55f, 0.85f, 0.45f)]
[TrackClipType(typeof(TransformScaleTweenClip))]
[TrackBindingType(typeof(Transform))]
public class TransformScaleTweenTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<TransformScaleTweenMixerBehaviour>.Create(graph, inputCount);
    }
}

public class TransformScaleTweenMixerBehaviour : PlayableBehaviour
{
    /// <summary>
    /// The transform that defaultScale belongs to; a new binding replaces both.
    /// </summary>
    private Transform trackBinding;
    /// <summary>
    /// Captured on the first frame with a given binding, before any clip has changed it, and used
    /// as the rest scale.
    /// </summary>
    private Vector3 defaultScale;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var transform = playerData as Transform;
        if (transform == null)
        {
            return;
        }

        // Re-captures only when the binding changes, so a scale written by earlier frames is never
        // taken as the default.
        if (trackBinding != transform)
        {
            trackBinding = transform;
            defaultScale = transform.localScale;
        }

        // Starts at zero: every contributing clip adds its scale times its weight.
        Vector3 scale = Vector3.zero;
        float totalWeight = 0f;
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float weight = playable.GetInputWeight(i);
            if (weight <= 0f)
            {
                continue;
            }
            var input = (ScriptPlayable<TransformScaleTweenBehaviour>)playable.GetInput(i);
            scale += input.GetBehaviour().Evaluate(input) * weight;
            totalWeight += weight;
        }

        // Example: one clip of weight 0.6 evaluating (2,2,2) with default (1,1,1) gives 1.2 + 0.4
        // = 1.6 on each axis. With no active clip the default is written. With a total weight
        // above 1 no default part is added, and the weighted sum is used as it is.
        transform.localScale = scale + (defaultScale * (1f - Mathf.Clamp01(totalWeight)));
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        // Puts the transform back to its captured scale when the graph is destroyed.
        if (trackBinding != null)
        {
            trackBinding.localScale = defaultScale;
        }
    }
}

/// <summary>
/// Progress through a tween clip, 0 at its start and 1 at its end, shaped by the curve.
/// </summary>
public static class TweenUtil
{
    public static float Progress(Playable playable, AnimationCurve curve)
    {
        double duration = playable.GetDuration();
        // Example: clip time 0.5 of duration 2 gives t 0.25, and a linear curve returns 0.25. A
        // zero-length clip counts as finished (t 1), and time past the end is clamped to 1.
        float t = duration > 0.0 ? Mathf.Clamp01((float)(playable.GetTime() / duration)) : 1f;
        // Without a curve, the linear t is used.
        return curve != null ? curve.Evaluate(t) : t;
    }
}
