/*
 * Forwards Unity pointer and drag callbacks as EventOnVirtualUIAction events through _appBinding,
 * tagging each with the matching GameInputName and the original event data. Nothing is sent while
 * _appBinding is null. Enter, exit and click events are sent only while the object is active in
 * the hierarchy, but drag events are sent without that check. Only the left mouse button produces
 * a Click.
 */
using UnityEngine.EventSystems;

namespace LansaLix
{
	public class GameUIGeneric : GameUIBase, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
	{
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.PointerEnter, this, eventData));
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.PointerExit, this, eventData));
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy && eventData.button == PointerEventData.InputButton.Left)
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.Click, this, eventData));
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.DragBegin, this, eventData));
		}

		public void OnDrag(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.Drag, this, eventData));
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.DragEnd, this, eventData));
		}

		public void OnDrop(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.DragDropped, this, eventData));
		}
	}

}
