/*
 * Names one state of an interactable as a Unity asset and turns that name into the handle that
 * every state comparison uses. The handle is cached in a field. The constructor sets it from the
 * field's initial value, which runs before Unity applies serialized data. For that reason
 * GetHandle rebuilds the handle from stateName whenever the cached one reports invalid.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/Interactables/InteractionState")]
    public sealed class InteractionState : LansaLix.SharedDataLoader.UnityEngine.UnityAsset, IEquatable<InteractionState>
    {
        [SerializeField] private string stateName = string.Empty;

        private InteractionStateHandle handle;

        public static readonly string StateNameAny = "Any State";
        public static readonly string StateNameDontChange = "Dont Change State";


        public string GetStateName()
        {
            return stateName;
        }

        public InteractionState()
        {
            handle.Set(stateName);
        }

        public InteractionStateHandle GetHandle()
        {
            if (handle.IsInvalid())
            {
                handle.Set(stateName);
            }

            return handle;
        }

        /// <summary>
        /// Both sides go through GetHandle, so neither side's cached handle has to be valid
        /// beforehand.
        /// </summary>
        public bool Equals(InteractionState other)
        {
            if (other == null)
            {
                return false;
            }

            return this.GetHandle().Equals(other.GetHandle());
        }

        public bool Equals(InteractionStateHandle? otherHandle)
        {
            if(otherHandle == null)
            {
                return false;
            }

            return this.GetHandle().Equals(otherHandle);
        }

        public override string ToString()
        {
            return "State: " + stateName;
        }
    }
}
