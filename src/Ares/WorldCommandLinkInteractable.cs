/*
 * Defines the world command that links an interactable entity to another entity, or clears the
 * link when the target handle is invalid. Clients may send it. On the server,
 * IsValidCommandFromClient first checks that the handles exist. Resolve then runs on server and
 * client alike and writes the link into InteractableDB, unless a link is already set.
 */
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public partial class WorldCommandLinkInteractable : WorldCommand
    {
        private EntityHandle interactableEntHandle = EntityHandle.InvalidEntity;
        private EntityHandle linkToEntHandle = EntityHandle.InvalidEntity;

        public WorldCommandLinkInteractable() {}

        /// <summary>
        /// Only the interactable handle is asserted valid. An invalid linkTo handle is allowed and
        /// leads Resolve to clear the link.
        /// </summary>
        public WorldCommandLinkInteractable(EntityHandle interactableEntityHandle, EntityHandle linkToEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, interactableEntityHandle.IsValid, $"Expected 'interactableEntityHandle' to be valid");
            
            interactableEntHandle = interactableEntityHandle;
            linkToEntHandle = linkToEntityHandle;
        }

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandLinkInteractable;

        public override bool CanBeSentFromClient() => true;

        /// <summary>
        /// Returns InvalidEntity rather than a requesting player's handle, which is what the
        /// trinket commands return.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => EntityHandle.InvalidEntity;

        // This function is ran on the server/offline only.
        // In this function, we only want to check that the data doesn't seem malicious.
        // Do not check that the data contains valid logic in this function!
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            EntityDB.IReadonly entityDB = worldStateRo.GetEntityDBRo();
            if (!worldStateRo.GetInteractableDBRo().GetHasEntity(interactableEntHandle))
            {
                Log.MaliciousBytesError(Logging.LogType.Error, $"WorldCommandLinkInteractable: interactable not found [DDI] {interactableEntHandle}");
                return false;
            }
            // The link target is looked up in the general EntityDB, not in InteractableDB. It is
            // checked only when it is valid, so an unlink request passes.
            if (linkToEntHandle.IsValid && !entityDB.GetHasEntity(linkToEntHandle))
            {
                Log.MaliciousBytesError(Logging.LogType.Error, $"WorldCommandLinkInteractable: linkToEntHandle not found [DDI] {linkToEntHandle}");
                return false;
            }
            return true;
        }
        
        // Checks if the command seems "possible". Command should be valid for both server and client! This Resolve function is ran on both.
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB interactableDB = worldState.GetInteractableDB();
            if (!interactableDB.GetHasEntity(interactableEntHandle)) return;
                
            EntityHandle alreadyLinkedTo = interactableDB.GetEntityLinkedTo(interactableEntHandle);
            // An existing link is never replaced directly. If the interactable is linked to A, a
            // request for B is ignored. A request with an invalid handle clears the link, and a
            // later request for B then succeeds.
            if (alreadyLinkedTo.IsValid && linkToEntHandle.IsValid)
            {
                Log.Info(LogGroups.Gameplay, $"WorldCommandLinkInteractable: Interactable {interactableEntHandle} is already linked to {alreadyLinkedTo}, ignoring {linkToEntHandle} link request");
                return;
            }
            interactableDB.SetEntityLinkedTo(interactableEntHandle, linkToEntHandle);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandLinkInteractable)}-EntityHandle:{interactableEntHandle}-LinkTo:{linkToEntHandle}";
        }
    }
}
