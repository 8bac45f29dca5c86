/*
 * Supplies the resource name and scene name the error screen loads.
 */
using UnityEngine;
namespace LansaLix;
public sealed class ErrorScreenVisual : BaseScreenVisual
{
	public const string ResourceName = "ErrorScreenVisual";

	public static readonly string SceneName = "Error";

	public override string GetResourceName()
	{
		return "ErrorScreenVisual";
	}
}
