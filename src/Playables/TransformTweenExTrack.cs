/*
 * Tweens local position, euler rotation and scale of the bound transform at once, with one start
 * and end triple per clip. Each frame the mixer evaluates every weighted clip from curve-shaped
 * progress. It sums positions and scales by weight and folds rotations together by slerp. The
 * weight not covered by clips is filled with the pose the transform had when first bound. That
 * pose is remembered per binding and restored when the graph destroys the mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[System.Serializable]
public class TransformTweenExBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Local position, rotation (euler angles) and scale at the clip's start and end; the curve
    /// maps clip progress (0 to 1) to the blend between them.
    /// </summary>
    public Vector3 startPosition = Vector3.zero;
    /// <summary>
    /// Defaults put a clip at the local origin with zero rotation and unit scale, so an untouched
    /// clip moves the transform there.
    /// </summary>
    public Vector3 endPosition = Vector3.zero;
    public Vector3 startEulerAngles = Vector3.zero;
    /// <summary>
    /// Euler angles are interpolated as plain numbers before conversion, so 0 to 360 turns a full
    /// circle and 350 to 10 turns 340 degrees the long way.
    /// </summary>
    public Vector3 endEulerAngles = Vector3.zero;
    public Vector3 startScale = Vector3.one;
    public Vector3 endScale = Vector3.one;
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
}

[System.Serializable]
public class TransformTweenExClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps => ClipCaps.Blending;

    /// <summary>
    /// Each playable made from this clip receives a clone of this template.
    /// </summary>
    public TransformTweenExBehaviour template = new TransformTweenExBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<TransformTweenExBehaviour>.Create(graph, template);
    }
}

/// <summary>
/// Tweens local position, rotation and scale of the bound transform together; outside any clip
/// the values it had are kept.
/// </summary>
[TrackColor(0.45f, 0.65f, 0.95f)]
[TrackClipType(typeof(TransformTweenExClip))]
[TrackBindingType(typeof(Transform))]
public class TransformTweenExTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<TransformTweenExMixerBehaviour>.Create(graph, inputCount);
    }
}

public class TransformTweenExMixerBehaviour : PlayableBehaviour
{
    /// <summary>
    /// The pose captured for trackBinding is the rest pose that clips blend from and the one
    /// restored at teardown.
    /// </summary>
    private Transform trackBinding;
    private Vector3 defaultPosition;
    private Quaternion defaultRotation;
    private Vector3 defaultScale;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var transform = playerData as Transform;
        if (transform == null)
        {
            return;
        }

        // Re-captures only when the binding changes, so a pose written by earlier frames is never
        // taken as the rest pose.
        if (trackBinding != transform)
        {
            trackBinding = transform;
            defaultPosition = transform.localPosition;
            defaultRotation = transform.localRotation;
            defaultScale = transform.localScale;
        }

        Vector3 position = Vector3.zero;
        Vector3 scale = Vector3.zero;
        // Rotation starts from the default, so the first clip's slerp replaces it fully: its share
        // of the weight seen so far is 1.
        Quaternion rotation = defaultRotation;
        float totalWeight = 0f;
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float weight = playable.GetInputWeight(i);
            if (weight <= 0f)
            {
                continue;
            }
            var input = (ScriptPlayable<TransformTweenExBehaviour>)playable.GetInput(i);
            TransformTweenExBehaviour behaviour = input.GetBehaviour();
            float progress = TweenUtil.Progress(input, behaviour.curve);
            // Position and scale add up by weight as on the scale track; rotations cannot be
            // added, so they are blended separately below.
            position += Vector3.LerpUnclamped(behaviour.startPosition, behaviour.endPosition, progress) * weight;
            scale += Vector3.LerpUnclamped(behaviour.startScale, behaviour.endScale, progress) * weight;
            Quaternion clipRotation = Quaternion.Euler(Vector3.LerpUnclamped(behaviour.startEulerAngles, behaviour.endEulerAngles, progress));
            totalWeight += weight;
            // Rotations blend in order, each by its share of the weight seen so far.
            rotation = Quaternion.Slerp(rotation, clipRotation, weight / totalWeight);
        }

        // The weight not covered by clips; it is 0 once clips cover a total weight of 1 or more.
        float rest = 1f - Mathf.Clamp01(totalWeight);
        transform.localPosition = position + (defaultPosition * rest);
        transform.localScale = scale + (defaultScale * rest);
        // Example: two clips of weight 0.5 each leave the rotation halfway between them and rest
        // 0. A single clip of weight 0.3 gives rest 0.7, so the result lies 70% of the way from
        // that clip's rotation back to the default.
        transform.localRotation = Quaternion.Slerp(rotation, defaultRotation, rest);
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        // Restores the whole captured pose when the graph is destroyed.
        if (trackBinding != null)
        {
            trackBinding.localPosition = defaultPosition;
            trackBinding.localRotation = defaultRotation;
            trackBinding.localScale = defaultScale;
        }
    }
}
