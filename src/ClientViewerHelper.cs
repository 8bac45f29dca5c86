/*
 * Reports whether an entity's viewer is still being set up. Both checks return true when the
 * entity exists but has no registered viewer yet, or when its viewer's controller is not fully
 * initialized. They return false when the entity is absent, its viewer is destroyed, or the viewer
 * is ready.
 */
using LansaLix.Ares;

namespace LansaLix
{
    public static class ClientViewerHelper
    {
        public static bool IsViewerInitializing(EntityHandle viewerEntityHandle, WorldState.IReadonly worldStateRo, AppViewersDB viewers)
        {
            var entityDb = worldStateRo.GetEntityDBRo();
            if (entityDb.GetHasEntity(viewerEntityHandle))
            {
                // A dead or removed entity counts as not initializing even if its viewer is
                // missing or unfinished.
                var isDead = EntityDBHelpers.IsDeadOrRemoved(worldStateRo, viewerEntityHandle);
                if (isDead)
                {
                    return false;
                }

                // An existing entity with no registered viewer is treated as still initializing,
                // not as failed.
                if (!viewers.TryGetViewer<IDataViewerEntityGeneral>(viewerEntityHandle, out var viewer))
                {
                    return true;
                }

                if (viewer.IsNullOrDestroyed())
                {
                    return false;
                }

                var isInit = viewer.GetIsControllerFullyInitialized();
                if (!isInit)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as IsViewerInitializing, except the entity is looked up in the interactable
        /// DB and there is no dead-or-removed check.
        /// </summary>
        public static bool IsInteractableViewerInitializing(EntityHandle viewerEntityHandle, InteractableDB.IReadonly interactableDbRo, AppViewersDB viewers)
        {
            if (interactableDbRo.GetHasEntity(viewerEntityHandle))
            {
                if (!viewers.TryGetViewer<IDataViewerEntityGeneral>(viewerEntityHandle, out var viewer))
                {
                    return true;
                }

                if (viewer.IsNullOrDestroyed())
                {
                    return false;
                }

                var isInit = viewer.GetIsControllerFullyInitialized();
                if (!isInit)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
