using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// Visual half of a screen. From its Start until it is destroyed it is registered in the
    /// resource registry under GetResourceName through the scene's ApplicationBinding, which is
    /// how its screen finds it.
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

        private Canvas SelfCanvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                }
                return _canvas;
            }
        }

        private CanvasGroup SelfCanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        // No Awake here: several visuals have their own. Start and OnDestroy hand over to
        // StartInternal and OnDestroyInternal.
        /// <summary>
        /// Registration waits for the binding, so the screen never sees a visual before the app
        /// is bound. It happens on the first Start, after whoever spawned the visual has named it.
        /// </summary>
        private void Start()
        {
            StartInternal();

            _appBinding = gameObject.FindApplicationBinding(true);
            if (_appBinding != null)
            {
                _appBinding.NotifyWhenAppBound(RegisterToAppBinding);
            }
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
            if (_isRegistered)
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
            if (SelfCanvas != null)
            {
                SelfCanvas.enabled = isVisible;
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
            if (SelfCanvasGroup != null)
            {
                SelfCanvasGroup.interactable = interactable;
            }
        }

        public bool IsInteractable()
        {
            return _isInteractable;
        }

        public void SetSortingOrder(int sortingOrder)
        {
            _sortingOrder = sortingOrder;
            if (SelfCanvas != null)
            {
                SelfCanvas.sortingOrder = sortingOrder;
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
