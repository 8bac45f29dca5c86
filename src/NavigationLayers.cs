/*
 * Navigation layers hold a default selectable, remember the previously selected UI and announce
 * changes through signals. The popup variant reports itself enabled or disabled as its component
 * turns on or off.
 */
using UnityEngine;

namespace LansaLix
{
    public class BaseNavigationLayer : MonoBehaviour, INavigationLayer
    {
        [SerializeField]
        private GameObject defaultSelectable;

        private IGameUIComponent defaultSelectableComponent;

        public IGameUIComponent PreviouslySelectedUI { get; set; }

        public Signal<INavigationLayer> LayerEnabledSignal { get; } = new Signal<INavigationLayer>();

        public Signal<INavigationLayer> LayerDisabledSignal { get; } = new Signal<INavigationLayer>();

        public Signal<INavigationLayer, IGameUIComponent> UpdateSelectableSignal { get; } = new Signal<INavigationLayer, IGameUIComponent>();

        public virtual void SetLayerNavigatable(bool navigatable)
        {
        }

        /// <summary>
        /// Replacing the default also clears PreviouslySelectedUI before listeners are told through
        /// UpdateSelectableSignal.
        /// </summary>
        public void SetDefaultGameSelectable(IGameUIComponent selectable)
        {
            defaultSelectableComponent = selectable;
            PreviouslySelectedUI = null;
            UpdateSelectableSignal.Dispatch(this, selectable);
        }

        public IGameUIComponent GetDefaultGameUISelectable()
        {
            // Resolves the serialized GameObject on first call and caches the component; a default
            // set through SetDefaultGameSelectable takes precedence.
            return defaultSelectableComponent = defaultSelectableComponent ?? defaultSelectable.GetComponent<IGameUIComponent>();
        }
    }
    public class PopupNavigationLayer : BaseNavigationLayer
    {
        protected void OnEnable()
        {
            LayerEnabledSignal.Dispatch(this);
        }

        protected void OnDisable()
        {
            LayerDisabledSignal.Dispatch(this);
        }
    }
}
