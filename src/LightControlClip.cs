using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class LightControlClip : PlayableAsset, ITimelineClipAsset
{
	#region Public Fields
	public LightControlBehaviour template = new LightControlBehaviour();
	#endregion

	#region Public Properties
	/// <summary>
	/// Blending lets overlapping clips on the track cross-fade.
	/// </summary>
	public ClipCaps clipCaps => ClipCaps.Blending;
	#endregion

	#region Public Methods
	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		// Each playable receives its own copy of template, so runtime changes do not edit the
		// asset.
		return ScriptPlayable<LightControlBehaviour>.Create(graph, template);
	}
	#endregion
}
