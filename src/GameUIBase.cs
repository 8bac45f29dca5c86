/*
 * Base MonoBehaviour for UI components. Awake caches one IGameUISubComponent, searched first on
 * this object and its children and then on its parents, and also finds the ApplicationBinding,
 * asserting that one exists. Subclasses that override Awake must call the base, because InputState
 * and any sound sending rely on _appBinding. The virtual hooks default to no hotkey, no audio
 * events, always activatable, and selectable only while active in the hierarchy.
 */
using FMODUnity;
using static LansaLix.InputSystem;
using static LansaLix.InputSystem.State;
using UnityEngine;

namespace LansaLix
{
    public abstract class GameUIBase : MonoBehaviour, IGameUIComponent
    {
        protected IGameUISubComponent _uiSubComponent;
        protected ApplicationBinding _appBinding;

        public Component Component
        {
            get { return this; }
        }

        protected IGameUIAccess InputState
        {
            get { return _appBinding.GetInputSystemGameUIAccess(); }
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {

        }

        protected virtual void OnDestroy()
        {

        }

        protected virtual void Awake()
        {
            // Only the first sub-component found is kept. The parent search runs only when nothing
            // is found on this object or its children.
            _uiSubComponent = GetComponentInChildren<IGameUISubComponent>();
            if (_uiSubComponent == null)
            {
                _uiSubComponent = GetComponentInParent<IGameUISubComponent>();
            }
            _appBinding = gameObject.FindApplicationBinding();
            Log.Assert(LogGroups.UI, _appBinding != null, GameObjectUtil.GetPath(gameObject), LogOptions.None, "Awake", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\UI\\GameUIComponents\\GameUIBase.cs", 56);
        }

        public bool IsGameUIComponent(IGameUIComponent other)
        {
            return this == other;
        }

        /// <summary>
        /// Returns false when no sub-component was found, because a null reference never matches
        /// `is T`.
        /// </summary>
        public bool HasUISubComponent<T>() where T : class, IGameUISubComponent
        {
            return _uiSubComponent is T;
        }

        public T GetUISubComponent<T>() where T : class, IGameUISubComponent
        {
            return (_uiSubComponent as T);
        }

        public virtual GameInputName GetHotkey()
        {
            return GameInputName.None;
        }

        public virtual EventReference? GetButtonHighlightedAudioEvent()
        {
            return null;
        }

        public virtual EventReference? GetButtonSelectedAudioEvent()
        {
            return null;
        }

        public virtual bool CanBeActivated()
        {
            return true;
        }

        public virtual bool CanBeSelected()
        {
            return Component != null && Component.gameObject.activeInHierarchy;
        }
    }
}
