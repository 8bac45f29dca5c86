using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// Visual half of a screen. While enabled it is registered in the resource registry under
    /// GetResourceName through the scene's ApplicationBinding, which is how its screen finds it.
    /// Visibility and sorting go through the Canvas on the same object, interactability through
    /// its CanvasGroup; either may be missing.
    /// </summary>
    public abstract class BaseScreenVisual : MonoBehaviour, IScreenVisual
    {
        protected ApplicationBinding _appBinding;

        private Canvas _canvas;
        private CanvasGroup _canvasGroup;
        private bool _isVisible = true;
        private bool _isInteractable = true;
        private bool _isLocked;
        private int _sortingOrder;
        private bool _isRegistered;

        public abstract string GetResourceName();

        /// <summary>
        /// Returns whether this visual consumed the input signal.
        /// </summary>
        public virtual bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            return false;
        }

        public virtual Selectable FirstGamepadSelectable => null;

        //---
        //Lifetime

        private void Awake()
        {
            _canvas = GetComponent<Canvas>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _appBinding = gameObject.FindApplicationBinding(true);
        }

        private void Start()
        {
            StartInternal();
        }

        /// <summary>
        /// Registration waits for the binding, so the screen never sees a visual before the app
        /// is bound. Disabling unregisters, so pooled visuals register anew each time they are
        /// taken.
        /// </summary>
        private void OnEnable()
        {
            if (_appBinding != null)
            {
                _appBinding.NotifyWhenAppBound(RegisterToAppBinding);
            }
        }

        private void OnDisable()
        {
            UnRegisterFromAppBinding();
        }

        private void OnDestroy()
        {
            UnRegisterFromAppBinding();
            OnDestroyInternal();
        }

        protected virtual void StartInternal()
        {
        }

        protected virtual void OnDestroyInternal()
        {
        }

        private void RegisterToAppBinding()
        {
            if (_isRegistered || !isActiveAndEnabled)
            {
                return;
            }
            _isRegistered = true;
            _appBinding.RegisterResource(GetResourceName(), this);
        }

        private void UnRegisterFromAppBinding()
        {
            if (!_isRegistered)
            {
                return;
            }
            _isRegistered = false;
            _appBinding.UnRegisterResource(GetResourceName(), this);
        }

        //---
        //IScreenVisual

        public virtual void SetVisible(bool isVisible)
        {
            _isVisible = isVisible;
            if (_canvas != null)
            {
                _canvas.enabled = isVisible;
            }
        }

        public virtual bool IsVisible()
        {
            return _isVisible;
        }

        public virtual void SetLocked(bool locked)
        {
            _isLocked = locked;
        }

        public bool IsLocked()
        {
            return _isLocked;
        }

        public void SetInteractable(bool interactable)
        {
            _isInteractable = interactable;
            if (_canvasGroup != null)
            {
                _canvasGroup.interactable = interactable;
            }
        }

        public bool IsInteractable()
        {
            return _isInteractable;
        }

        public void SetSortingOrder(int sortingOrder)
        {
            _sortingOrder = sortingOrder;
            if (_canvas != null)
            {
                _canvas.sortingOrder = sortingOrder;
            }
        }

        public int GetSortingOrder()
        {
            return _sortingOrder;
        }

        /// <summary>
        /// Whether pointer hits on this visual are ignored for the given kind of pointer check.
        /// </summary>
        public virtual bool DoesIgnorePointerOverUI(IgnorePointerOverUI ignore)
        {
            return false;
        }
    }
}
