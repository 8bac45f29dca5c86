using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Serializable, so each clip's template values are saved in the timeline asset.
/// </summary>
[Serializable]
public class LightControlBehaviour : PlayableBehaviour
{
	#region Public Fields
	public Color color = Color.white;
	public float intensity = 1;
	public float bounceIntensity = 1;
	public float range = 10;

	#endregion
}
