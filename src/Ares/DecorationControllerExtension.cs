/*
 * Base for extensions attached to a world decoration: it holds the decoration and its fx state
 * controllers, takes its entity handle from the decoration, and clears both references on
 * deinitialization.
 */
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Ares
{
    public abstract class DecorationControllerExtension : EntityControllerExtension
    {
        public WorldDecorationController DecorationController { get; set; }

        public WorldDecorationFxStateController DecorationFxStateController { get; set; }

        /// <summary>
        /// Returns the invalid entity whenever no decoration controller is set, for example before
        /// assignment or after deinitialization.
        /// </summary>
        public override EntityHandle EntityHandle => DecorationController?.EntityHandle ?? EntityHandle.InvalidEntity;

        public override void OnEntityControllerFullyInitialized()
        {
        }

        public override void OnEntityControllerDeinitialized()
        {
            DecorationController = null;
            DecorationFxStateController = null;
        }
    }
}
