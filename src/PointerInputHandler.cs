using LansaLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Forwards UI pointer events as signals carrying this GameObject, so listeners know which element
/// fired. Events only arrive with an EventSystem present and a raycaster able to hit this object.
/// </summary>
public class PointerInputHandler : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
    public Signal<GameObject> PointerEnterSignal { get; } = new();
    public Signal<GameObject> PointerExitSignal { get; } = new();
    public Signal<GameObject, PointerEventData.InputButton> PointerClickSignal { get; } = new();
    [SerializeField] private bool debugLogEvents;
    public void OnPointerClick(PointerEventData eventData)
    {
        if (debugLogEvents) { Debug.Log("Pointer click " + this); }
        // Click listeners also receive which mouse button was pressed.
        PointerClickSignal.Dispatch(this.gameObject, eventData.button);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (debugLogEvents) { Debug.Log("Pointer enter " + this); }
        PointerEnterSignal.Dispatch(this.gameObject);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (debugLogEvents) { Debug.Log("Pointer exit " + this); }
        PointerExitSignal.Dispatch(this.gameObject);
    }
}
