/*
 * Indexes the dialog scene's instance roots by the visual component type found under each, and
 * publishes itself as a named resource once the application binding is ready. Each direct child is
 * a root meant to hold a single template instance, and BaseDialogScreen looks roots up by visual
 * type and adds reused clones under them. The registration is removed on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    public class DialogScreensLookup : MonoBehaviour
    {
        public const string SceneName = "DialogScreens";
        public const string ResourceName = "DialogScreensLookup";

        //Keys are the visual classes in the respective instances
        //Values are the game objects that have one instance and the respective visual
        private Dictionary<Type, GameObject> _dialogInstanceRoots = new Dictionary<Type, GameObject>();

        private ApplicationBinding _appBinding = null;

        //---
        //Lifetime

        private void Start()
        {
            CollectInstanceRoots();
            _appBinding = gameObject.FindApplicationBinding(true);
            _appBinding?.NotifyWhenAppBound(RegisterToAppBinding);
        }

        private void OnDestroy()
        {
            _appBinding?.UnRegisterResource(ResourceName, this);
        }

        private void RegisterToAppBinding()
        {
            _appBinding?.RegisterResource(ResourceName, this);
        }

        private void CollectInstanceRoots()
        {
            _dialogInstanceRoots.Clear();
            for (int i = 0; i < transform.childCount; ++i)
            {
                var instanceRoot = transform.GetChild(i).gameObject;

                Log.Assert(LogGroups.UI, instanceRoot.transform.childCount == 1, $"Only 1 dialog instance can be placed under {GetType()} {nameof(DialogScreensLookup)}");
                if (instanceRoot.transform.childCount > 0)
                {
                    // Passing true includes inactive objects, so an inactive template is still
                    // found.
                    var dialogVisual = instanceRoot.transform.GetChild(0).gameObject.GetComponentInChildren<BaseDialogScreenVisual>(true);
                    Log.Assert(LogGroups.Engine, dialogVisual != null, $"Instance visual missing for {instanceRoot}");
                    if (dialogVisual != null)
                    {
                        // A later root with the same visual type overwrites an earlier one.
                        _dialogInstanceRoots[dialogVisual.GetType()] = instanceRoot;
                    }
                }
            }
        }

        public GameObject GetVisualsRoot(Type dialogVisualClass)
        {
            // An unknown type returns null, which CreateVisual asserts on before stopping.
            if (!_dialogInstanceRoots.TryGetValue(dialogVisualClass, out var root))
            {
                return null;
            }

            return root;
        }
    }
}
