/*
 * Tweens one named material property per clip, float or colour, on every material of the bound
 * renderer that has it. Each clip's playable gets its own copy of the clip's template behaviour.
 * Each frame the mixer walks the clip inputs that have positive weight. For each one it turns clip
 * time into curve-shaped progress through TweenUtil.Progress, interpolates the clip's start and
 * end values, and blends the result into the material's current value by the input weight. No
 * start value is stored, so when clips end the materials keep the last value written.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[System.Serializable]
public class RendererMaterialPropTweenBehaviour : PlayableBehaviour
{
    public enum PropertyType
    {
        Float,
        Color,
    }

    /// <summary>
    /// The material property tweened from its start to its end value; the curve maps clip
    /// progress (0 to 1) to the blend between them.
    /// </summary>
    public string propertyName = string.Empty;
    /// <summary>
    /// Float uses startFloat and endFloat; any other type uses the colour pair, and the mixer reads
    /// only the pair of the chosen type.
    /// </summary>
    public PropertyType propertyType = PropertyType.Float;
    public float startFloat;
    public float endFloat;
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    /// <summary>
    /// A curve that leaves 0..1 makes the tween overshoot, since the mixer interpolates unclamped.
    /// </summary>
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
}

[System.Serializable]
public class RendererMaterialPropTweenClip : PlayableAsset, ITimelineClipAsset
{
    /// <summary>
    /// Blending lets clips overlap on the track; Timeline then gives the mixer fading input weights
    /// for them.
    /// </summary>
    public ClipCaps clipCaps => ClipCaps.Blending;

    /// <summary>
    /// Edited in the inspector; each playable created from the clip receives its own clone of this
    /// template, so clip instances do not share state.
    /// </summary>
    public RendererMaterialPropTweenBehaviour template = new RendererMaterialPropTweenBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<RendererMaterialPropTweenBehaviour>.Create(graph, template);
    }
}

/// <summary>
/// Tweens float or colour properties on the materials of the bound renderer. Each clip names its
/// property; materials without it are left alone.
/// </summary>
[TrackColor(0.95f, 0.55f, 0.35f)]
[TrackClipType(typeof(RendererMaterialPropTweenClip))]
[TrackBindingType(typeof(Renderer))]
public class RendererMaterialPropTweenTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // The mixer gets one input per clip of the track.
        return ScriptPlayable<RendererMaterialPropTweenMixerBehaviour>.Create(graph, inputCount);
    }
}

public class RendererMaterialPropTweenMixerBehaviour : PlayableBehaviour
{
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Nothing happens while the track is unbound or bound to something other than a Renderer.
        var renderer = playerData as Renderer;
        if (renderer == null)
        {
            return;
        }

        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float weight = playable.GetInputWeight(i);
            // Inputs outside their clip's time have weight 0 and are skipped, so only active or
            // fading clips touch the materials.
            if (weight <= 0f)
            {
                continue;
            }

            // The cast holds because the track accepts only RendererMaterialPropTweenClip, whose
            // playables carry this behaviour.
            var input = (ScriptPlayable<RendererMaterialPropTweenBehaviour>)playable.GetInput(i);
            RendererMaterialPropTweenBehaviour behaviour = input.GetBehaviour();
            if (string.IsNullOrEmpty(behaviour.propertyName))
            {
                continue;
            }

            float progress = TweenUtil.Progress(input, behaviour.curve);
            // Reading renderer.materials gives this renderer its own material instances, so
            // materials shared with other renderers are not changed.
            foreach (Material material in renderer.materials)
            {
                if (!material.HasProperty(behaviour.propertyName))
                {
                    continue;
                }

                if (behaviour.propertyType == RendererMaterialPropTweenBehaviour.PropertyType.Float)
                {
                    float value = Mathf.LerpUnclamped(behaviour.startFloat, behaviour.endFloat, progress);
                    // Example: current value 0, tweened value 10 and weight 0.25 give 2.5. With
                    // two overlapping clips, the later input blends onto what the earlier one
                    // wrote this frame.
                    material.SetFloat(behaviour.propertyName, Mathf.Lerp(material.GetFloat(behaviour.propertyName), value, weight));
                }
                else
                {
                    // Any property type other than Float takes this branch.
                    Color value = Color.LerpUnclamped(behaviour.startColor, behaviour.endColor, progress);
                    material.SetColor(behaviour.propertyName, Color.Lerp(material.GetColor(behaviour.propertyName), value, weight));
                }
            }
        }
    }
}
