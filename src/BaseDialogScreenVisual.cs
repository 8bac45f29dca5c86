using System;
using UnityEngine;

namespace LansaLix
{
    public abstract class BaseDialogScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Set by the owning screen on creation and cleared on release, so a pooled instance never
        /// keeps a stale callback.
        /// </summary>
        public Action CloseCallback = null;

        public abstract bool ApplyScreenInputInternal(InputSignal inputSignal, EcsComponents comps);

        //---
        //Specific visual attribute functions

        public void Clear()
        {
            // Cleared before ClearInternal, so subclass cleanup cannot trigger a close.
            CloseCallback = null;
            ClearInternal();
        }

        /// <summary>
        /// Called on visual creation
        /// </summary>
        public virtual void Initialize(EcsEventSystem.EventDB eventDb)
        {

        }

        /// <summary>
        /// For things that cant be handled in OnDisable e.g. button animations
        /// </summary>
        protected virtual void ClearInternal()
        {

        }

        /// <summary>
        /// Called on dialog open
        /// </summary>
        public virtual void Set(IScreenOpenParams screenParams)
        {

        }

        //---
        //Base functions
        public override string GetResourceName()
        {
            // Pooled clones get numbered names, so this differs per instance.
            return gameObject.name;
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            return ApplyScreenInputInternal(inputSignal, comps);
        }

        //---
        //Helpers

        /// <param name="screenParamsCast">Return the cast variable if succeeds.</param>
        /// <returns>Return true if it is the right/castable type.</returns>
        protected bool TryCastScreenParams<T>(IScreenOpenParams screenParams, out T screenParamsCast) where T : class, IScreenOpenParams
        {
            var screenParamsCastVar = screenParams as T;
            if (screenParamsCastVar == null)
            {
                Log.Error(LogGroups.UI, $"The wrong type of params [{screenParams?.GetType()}] were passed in to {GetType()}");
            }

            screenParamsCast = screenParamsCastVar;

            return (screenParamsCastVar != null);
        }
    }
}
