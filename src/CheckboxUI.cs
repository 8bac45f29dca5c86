/*
 * Checkbox widget that keeps a checked flag, shows the bullet image only while checked, and swaps
 * a localized label between the enabled and disabled strings. Input reaches it through TryTrigger,
 * which toggles the state and raises OnToggled only when the wrapped button accepts the signal.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix {

public sealed class CheckboxUI : MonoBehaviour
{
    [SerializeField]
    private GameUIButton button;
    [SerializeField]
    private Image bullet;
    [SerializeField]
    private LocalizeStringEvent locStringEvent;
    [SerializeField]
    private LocalizedString enabledLocString;
    [SerializeField]
    private LocalizedString disabledLocString;

    public System.Action<bool> OnToggled;

    public GameUIButton Button => button;
    public bool IsChecked { get; private set; }

    /// <summary>
    /// Updates the visuals without raising OnToggled, so the state can be set silently; the label
    /// step is skipped when no LocalizeStringEvent is assigned.
    /// </summary>
    public void Set( bool setIsChecked )
    {
        IsChecked = setIsChecked;
        bullet.gameObject.SetActive( IsChecked );

        if ( locStringEvent != null )
        {
            LocalizedString localizedString = IsChecked ? enabledLocString : disabledLocString;
            locStringEvent.StringReference = localizedString;
        }
    }

    public void SetInteractable( bool isInteractable )
    {
        button.SetState( isInteractable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled );
        button.Button.interactable = isInteractable;
    }

    private void Toggle()
    {
        Set( !IsChecked );
        OnToggled?.Invoke( IsChecked );
    }

    public bool TryTrigger( InputSignal inputSignal )
    {
        if ( button.TryTrigger( inputSignal ) )
        {
            Toggle();
            return true;
        }

        return false;
    }
}

}
