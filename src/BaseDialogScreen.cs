/*
 * Provides the shared dialog-screen flow for subclasses. Open parameters are stored on initialize.
 * Loading the visual waits for the dialog scene's lookup resource, then takes an inactive instance
 * under the root registered for the subclass's visual type, or clones the first child when every
 * instance is in use. The chosen visual receives the event database, a close callback that queues
 * a screen-close event, and the stored parameters through InitDialogScreen. Deinitializing runs
 * the subclass hook first, then clears and deactivates the visual so the instance can be reused,
 * while closing only queues a destroy event.
 */
using System;
using System.Collections;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public abstract class BaseDialogScreen<TVisual, TComps> : BaseScreen<TVisual, TComps> 
        where TVisual : BaseDialogScreenVisual
        where TComps : BaseScreen<TVisual, TComps>.Components, new()
    {
        public class OpenParams : IScreenOpenParams
        {
        }

        /// <summary>
        /// InitDialogScreen reads whatever was stored here last, and it stays null when the screen
        /// was opened without parameters.
        /// </summary>
        protected IScreenOpenParams _screenParams = null;
        /// <summary>
        /// Set from the chosen visual's resource name, which by default is the GameObject name, and
        /// reset to empty on release, so GetVisualResourceName returns empty while no visual is
        /// held.
        /// </summary>
        protected string _visualResourceName = string.Empty;

        //---
        //Specific Screen functions

        /// <returns>Return the Type of the respective child class of BaseDialogScreenVisual</returns>
        protected abstract Type GetDialogVisualClass();

        //---
        //Base functions

        public override string GetVisualResourceName()
        {
            return _visualResourceName;
        }

        public override string GetVisualSceneToLoad()
        {
            return DialogScreensLookup.SceneName;
        }

        protected override void InitializeInternal(TComps comps, IScreenOpenParams screenParams = null)
        {
            _screenParams = screenParams;
            InitializeDialogInternal(comps, null);
        }

        protected override void DeinitializeInternal(TComps comps)
        {
            DeinitializeDialogInternal(comps);
            ReleaseVisual();
        }

        /// <summary>
        /// Init for dialog, also called on dialog open
        /// </summary>
        protected virtual void InitializeDialogInternal(TComps comps, IScreenOpenParams screenParams = null)
        {
        }

        /// <summary>
        /// Deinit for dialog, also called on dialog close
        /// </summary>
        protected virtual void DeinitializeDialogInternal(TComps comps)
        {
        }

        /// <summary>
        /// Dialog have their own way of creating visual because they are in isolated scenes
        /// </summary>
        protected override IEnumerator LoadVisualInternal(ClientApplicationState appState)
        {
            var screens = appState.Screens;
            var resourceRegistry = appState.GetResourceRegistryRo();
            // The lookup is cached on the shared screens state, so only the first dialog load
            // waits for the resource to be registered.
            if (screens.dialogScreensLookup == null)
            {
                yield return new WaitUntilResourceRegistered(resourceRegistry, DialogScreensLookup.ResourceName);
                screens.dialogScreensLookup = resourceRegistry.GetResource<DialogScreensLookup>(DialogScreensLookup.ResourceName);
            }

            // The pooled components are released when the using block ends, so CreateVisual may
            // use them only synchronously.
            using (ComponentsUtil.GetCompsFromPool(appState, out TComps comps))
            {
                CreateVisual(comps, comps.screens.dialogScreensLookup);
            }
        }

        protected override void CloseInternal(TComps comps)
        {
            comps.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
        }

        private void CreateVisual(TComps comps, DialogScreensLookup dialogScreensLookup)
        {
            var visualRoot = dialogScreensLookup.GetVisualsRoot(GetDialogVisualClass());
            Log.Assert(LogGroups.Engine, visualRoot != null, $"DialogScreen has bad lookup, please readd this dialog screen into DialogScreens");
            if (visualRoot == null)
            {
                return;
            }

            UnityEngine.GameObject outInstance = null;
            //Pick an inactive instance first
            for (int i = 0; i < visualRoot.transform.childCount; ++i)
            {
                var instance = visualRoot.transform.GetChild(i).gameObject;
                // An active instance is in use by an open dialog, and ReleaseVisual deactivates it
                // to hand it back.
                if (!instance.activeSelf)
                {
                    outInstance = instance;
                    break;
                }
            }

            //Else we spawn new instance
            if (outInstance == null)
            {
                // Child 0 serves as the template, since the lookup expects one child per root and
                // any extra children are clones made here.
                outInstance = UnityEngine.Object.Instantiate(visualRoot.transform.GetChild(0).gameObject, visualRoot.transform);
                // With two active children, the clone becomes the third child and gets " 3"
                // appended to its name.
                outInstance.name += string.Format(" {0}", visualRoot.transform.childCount);
            }

            outInstance.SetActive(true);
            // Searches only active objects, which is why SetActive(true) comes first.
            var dialogVisual = outInstance.GetComponentInChildren<TVisual>(false);
            Log.Assert(LogGroups.Engine, dialogVisual != null, $"DialogScreen visual {GetScreenName()} not attached to instance, please add it");
            if (dialogVisual == null)
            {
                return;
            }

            _visualResourceName = dialogVisual.GetResourceName();

            dialogVisual.Initialize(comps.events.GetEventDB());
            // The close event goes through AddCallback, using the components it supplies, because
            // the pooled ones from this load are already released by then.
            dialogVisual.CloseCallback = () =>
            {
                AddCallback(visualRefComps =>
                {
                    visualRefComps.events.AddEvent(EventScreenClose.Create(GetScreenName()));
                });
            };
            dialogVisual.SetVisible(false);
            InitDialogScreen(dialogVisual, comps);
        }

        /// <summary>
        /// Runs after the visual is active, initialized and hidden; an override that skips the base
        /// call must pass the params to the visual itself.
        /// </summary>
        protected virtual void InitDialogScreen(TVisual visual, TComps comps)
        {
            visual.Set(_screenParams);
            comps.events.AddEvent(EventUnhoverUI.Create());
        }

        private void ReleaseVisual()
        {
            // ClearVisual still runs when no visual is found.
            var dialogVisual = GetVisualSpecific();
            if (dialogVisual != null)
            {
                dialogVisual.Clear();
                dialogVisual.gameObject.SetActive(false);
                _visualResourceName = string.Empty;
            }

            ClearVisual();
        }
    }
}
