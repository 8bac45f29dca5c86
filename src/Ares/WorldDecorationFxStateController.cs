/*
 * Specialises the world-entity FX state controller for decorations, keeping a typed decoration
 * controller and delegating per-frame updates to the shared internal routine.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("World Decoration FxState Controller")]
    public sealed class WorldDecorationFxStateController : WorldEntityFxStateController
    { 
        private WorldDecorationController decorationController;
        public WorldDecorationController DecorationController
        {
            get => decorationController;
            // The same value is stored both as the base IEntityController and as the typed field,
            // so the two stay in sync.
            set
            {
                IEntityController = value;
                decorationController = value;
            }
        }
			
        /// <summary>
        /// Passes comps and deltaTime straight to the base class's internal update routine.
        /// </summary>
        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            OnVfxSystemUpdateControllerInternal(comps, deltaTime);
        }
    }
}
