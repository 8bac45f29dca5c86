/*
 * Base for settings pages that name their first gamepad target, set up and refresh from shared
 * components, and handle screen input.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix {
public abstract class BaseSettingsPage : MonoBehaviour {
	public abstract Selectable FirstGamepadSelectable { get; }
	public abstract void Initialize(SettingsScreen.Components comps);
	public abstract void Refresh(SettingsScreen.Components comps);
	public abstract bool ApplyScreenInput(InputSignal inputSignal);
}
}
