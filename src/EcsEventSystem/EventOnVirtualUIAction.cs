/*
 * Wraps a virtual UI action: the input name, the source UI component, an optional position and an
 * optional pointer button. Create derives the last two from PointerEventData, the getters expose
 * them, and Loggable is false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnVirtualUIAction : Event<EventOnVirtualUIAction>, IGenericPoolObjectOnRelease
    {
        GameInputName _inputName;
        IGameUIComponent _gameUI;
        Vector2 _position = Vector2.zero;
        PointerEventData.InputButton? _whichButton;

        public GameInputName GetGameInputName()
        {
            return _inputName;
        }

        public IGameUIComponent GetGameUI()
        {
            return _gameUI;
        }

        public Vector2 GetPosition()
        {
            return _position;
        }

        public PointerEventData.InputButton? GetWhichButton()
        {
            return _whichButton;
        }

        public override bool Loggable => false;

        public static EventOnVirtualUIAction Create(GameInputName inputName, IGameUIComponent gameUI, PointerEventData pointerData)
        {
            // Pointer data must be present exactly when the input name reports HasPointerData; the
            // input name becomes the assertion message.
            Log.Assert(LogGroups.UI, inputName.HasPointerData() == (pointerData != null), inputName.ToString());

            var evt = Event.GetFromPool<EventOnVirtualUIAction>();
            evt._inputName = inputName;
            evt._gameUI = gameUI;
            // Drag stores the pointer delta, other pointer inputs store the pointer position, and
            // a missing pointer gives Vector2.zero.
            evt._position = pointerData != null ? (inputName == GameInputName.Drag ? pointerData.delta : pointerData.position) : Vector2.zero;
            evt._whichButton = pointerData == null ? (PointerEventData.InputButton?)null : pointerData.button;
            return evt;
        }

        public void OnReleaseGenericPoolObject()
        {
            // Clearing the UI reference on release keeps a pooled instance from holding on to the
            // component.
            _gameUI = null;
        }

        public override string ToString()
        {
            string path = "unknown";
            if (_gameUI != null && _gameUI.Component != null && _gameUI.Component.gameObject != null)
            {
                path = GameObjectUtil.GetPath(_gameUI.Component.gameObject);
            }
            string details = "";
            if (_whichButton.HasValue)
            {
                details = $"-{_whichButton.Value}";
            }
            return $"{nameof(EventOnVirtualUIAction)}-{_inputName}-{path}{details}";
        }
    }
}
