/*
 * Keeps a queue of pending ActionState entries for the action system, along with a flag that marks
 * an active resolve and a count of actions added since the last resolve. Each Push method formats
 * a log description from its arguments and hands a new ActionState, built by the matching
 * ActionState factory, to AddAction, which appends it and bumps the count. Consumers drain entries
 * with RemoveFromBottomOfStack, which takes index 0, so the oldest entry comes out first. None of
 * this state is carried into world-state copies, hashes or FlatBuffers data; CopyTo and
 * GetVerifyHash assert that the queue is idle instead.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class ActionStackDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ActionStackDB.IReadonly
    {
        /// <summary>
        /// Excluded from world-state copying by the attribute; CopyTo and GetVerifyHash assert it
        /// is false rather than transferring it.
        /// </summary>
        [WsNotCopied]
        private bool isResolvingActionStack;

        public bool IsResolvingActionStack => isResolvingActionStack;

        /// <summary>
        /// Counts every AddAction call and is reset only when SetIsResolvingActionStack(false)
        /// runs, not when actions are removed; pushing 3 actions and removing 2 still leaves it at
        /// 3.
        /// </summary>
        [WsNotCopied]
        private int addedActionsSinceLastResolve;

        public int AddedActionsSinceLastResolve => addedActionsSinceLastResolve;

        /// <summary>
        /// Kept in insertion order, so index 0 is always the oldest pending action.
        /// </summary>
        [WsNotCopied]
        private List<ActionState> actionStates = new List<ActionState>();

        /// <summary>
        /// Nothing is transferred, and copyTo comes back as it was. The asserts make copying valid
        /// only between resolves: the queue must be empty, no resolve may be running, and the add
        /// counter must be zero.
        /// </summary>
        public ActionStackDB CopyTo(ActionStackDB copyTo)
        {
            Log.Assert(LogGroups.Gameplay, actionStates.Count == 0);
            Log.Assert(LogGroups.Gameplay, !IsResolvingActionStack);
            Log.Assert(LogGroups.Gameplay, addedActionsSinceLastResolve == 0);
            return copyTo;
        }

        /// <summary>
        /// Adds nothing to the hash and returns its current value, after asserting the same idle
        /// conditions as CopyTo.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            Log.Assert(LogGroups.Gameplay, actionStates.Count == 0);
            Log.Assert(LogGroups.Gameplay, !IsResolvingActionStack);
            Log.Assert(LogGroups.Gameplay, addedActionsSinceLastResolve == 0);
            return hash.hash;
        }

        /// <summary>
        /// No per-entity data is stored, so registering and unregistering do nothing and
        /// GetHasEntity always reports false.
        /// </summary>
        public void RegisterEntity(EntityHandle entityHandle)
        {
        }

        public void UnregisterEntity(EntityHandle entityHandle)
        {
        }

        public bool GetHasEntity(EntityHandle entityHandle)
        {
            return false;
        }

        /// <summary>
        /// Looks only at the queue; the resolving flag and the add counter do not affect the
        /// result.
        /// </summary>
        public bool IsEmpty()
        {
            return actionStates.Count == 0;
        }

        /// <summary>
        /// Setting the flag to true leaves the counter as it is, while clearing it zeroes the
        /// counter. For example, 4 adds followed by SetIsResolvingActionStack(false) give 0, and
        /// the next push gives 1.
        /// </summary>
        public void SetIsResolvingActionStack(bool set)
        {
            isResolvingActionStack = set;

            if (!isResolvingActionStack)
            {
                addedActionsSinceLastResolve = 0;
            }
        }

        /// <summary>
        /// Empties the queue but leaves the resolving flag and the add counter untouched, so
        /// GetVerifyHash and CopyTo can still assert on a nonzero counter afterwards.
        /// </summary>
        public void ForceRemoveAllActions()
        {
            actionStates.Clear();
        }

        /// <summary>
        /// Every optional part of the description collapses to an empty string when it has no
        /// source: an invalid parent handle, or a null status effect or lootable. actionData and
        /// abilityData are dereferenced, so they must not be null.
        /// </summary>
        public void PushActionFromAbility(EntityHandle casterEntHandle, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, EntityHandle targetUnitHandle, 
                                          FixVec2 actionTargetPosition, AbilityData abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, ActionData actionData, 
                                          WorldHandle.Handle<WorldHandle.AbilityInUse> parentAbilityInUseHandle,
                                          StatusEffectData parentStatusEffectData, ILootable parentLootableData)
        {
            string parentAbilityInUseLogString = parentAbilityInUseHandle.IsValid ? $" from parent ability in use {parentAbilityInUseHandle}" : string.Empty;
            string parentStatusEffectLogString = parentStatusEffectData != null ? $" from status effect {parentStatusEffectData.DebugName}" : string.Empty;
            string parentLootableLogString = parentLootableData != null ? $" from lootable: {parentLootableData}" : string.Empty;
            
            string logString = $"{actionData.name} ({actionData.Guid}) from Ability {abilityData.DebugName} with target {targetUnitHandle} added by {casterEntHandle}{parentAbilityInUseLogString}" +
                $"{parentStatusEffectLogString}{parentLootableLogString}";
            // All arguments pass unchanged to CreateForAbility, together with the finished
            // description.
            AddAction(ActionState.CreateForAbility(casterEntHandle, casterUnitPositionPrevious, casterUnitPositionNew, targetUnitHandle, actionTargetPosition, abilityData, 
                                                   abilityInUseHandle, actionData, parentAbilityInUseHandle, parentStatusEffectData, parentLootableData, logString));
        }

        /// <summary>
        /// statusEffect and actionData are dereferenced when the description is built, so both must
        /// be non-null; triggeredByAbility and lootableData are optional.
        /// </summary>
        public void PushActionForStatusEffect(EntityHandle casterEntHandle, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, EntityHandle attachedUnitHandle, 
                                              FixVec2 actionTargetPosition, ActionData actionData, StatusEffectState.IReadOnly statusEffectState, 
                                              StatusEffectData statusEffect, AbilityData triggeredByAbility, ILootable lootableData)
        {
            string triggeredByAbilityLogString = triggeredByAbility != null ? $" triggered by ability: {triggeredByAbility}" : string.Empty;
            string lootableLogString = lootableData != null ? $" from lootable: {lootableData}" : string.Empty;
            string logString = $"{actionData.name} ({actionData.Guid}) from Status Effect {statusEffect.DebugName} attached to {attachedUnitHandle} added by {casterEntHandle}{triggeredByAbilityLogString}{lootableLogString}";
            AddAction(ActionState.CreateForStatusEffect(casterEntHandle, casterUnitPositionPrevious, casterUnitPositionNew, attachedUnitHandle, 
                                                        actionTargetPosition, actionData, statusEffectState, statusEffect, triggeredByAbility, lootableData, logString));
        }

        /// <summary>
        /// The description contains no action name, but statusEffect is still dereferenced here.
        /// </summary>
        public void PushFinishActionForStatusEffect(EntityHandle casterEntHandle, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, EntityHandle attachedUnitHandle,
                                                    StatusEffectState.IReadOnly statusEffectState, LansaLix.Ares.SharedSOs.StatusEffectData statusEffect,
                                                    ActionData setStatusEffectFinishActionData, AbilityData triggeredByAbility, ILootable lootableData)
        {
            string triggeredByAbilityLogString = triggeredByAbility != null ? $" triggered by ability: {triggeredByAbility}" : string.Empty;
            string lootableLogString = lootableData != null ? $" from lootable: {lootableData}" : string.Empty;
            string logString = $"finish action for status effect ({statusEffect.DebugName}) attached to {attachedUnitHandle} added by {attachedUnitHandle}{triggeredByAbilityLogString}{lootableLogString}";
            // setStatusEffectFinishActionData becomes the action data of the new entry; the
            // literal false is passed through to the factory as it stands.
            AddAction(ActionState.CreateFinishActionForStatusEffect(casterEntHandle, attachedUnitHandle, casterUnitPositionPrevious, casterUnitPositionNew,
                     setStatusEffectFinishActionData, statusEffectState, statusEffect, triggeredByAbility, lootableData, false, logString));
        }
        
        /// <summary>
        /// Unlike the other push methods, this one takes no caster positions; lootableData and
        /// interactableData each add text only when non-null.
        /// </summary>
        public void PushActionFromPassiveAction(EntityHandle casterEntHandle, EntityHandle targetUnitHandle, FixVec2 actionTargetPosition, ActionData actionData,
                                                ILootable lootableData, InteractableData interactableData)
        {
            string lootableLogString = lootableData != null ? $" from lootable: {lootableData}" : string.Empty;
            string interactableLogString = interactableData != null ? $" from interactable: {interactableData}" : string.Empty;
            string logString = $"{actionData.name} ({actionData.Guid}) from Passive Action with target {targetUnitHandle} added by {casterEntHandle}{lootableLogString}{interactableLogString}";
			
            AddAction(ActionState.CreateForPassiveAction(casterEntHandle, targetUnitHandle, null, actionTargetPosition, 
                                                         actionData, lootableData, interactableData, logString));
        }

        /// <summary>
        /// Only setActionData is dereferenced; a null interactableData simply leaves its part of
        /// the description empty.
        /// </summary>
        public void PushActionForEquipmentModification(EntityHandle ownerHandle, WorldHandle.Handle<WorldHandle.Inventory> equipmentHandle, 
                                                       FixVec2 setActionTargetPosition, ActionData setActionData, InteractableData interactableData)
        {
            string interactableLogString = interactableData != null ? $" from interactable: {interactableData}" : string.Empty;
            string logString = $"{setActionData.name} ({setActionData.Guid}) from interactable {interactableLogString} triggered by {ownerHandle} for equipmentHandle{equipmentHandle}";
            AddAction(ActionState.CreateForEquipmentModification(ownerHandle, equipmentHandle, setActionTargetPosition, setActionData, interactableData, logString));
        }

        /// <summary>
        /// Every push goes through this method, so the list and the add counter always grow
        /// together by one.
        /// </summary>
        private void AddAction(ActionState actionState)
        {
            addedActionsSinceLastResolve++;
            actionStates.Add(actionState);
            Log.Debug(LogGroups.ActionStack, $"Adding action: {actionState}. Action queue size is now {actionStates.Count}.");
        }

        /// <summary>
        /// Takes the oldest entry. The List indexer throws ArgumentOutOfRangeException when the
        /// queue is empty, so callers check IsEmpty first. RemoveAt(0) shifts every remaining entry
        /// down by one.
        /// </summary>
        public ActionState RemoveFromBottomOfStack()
        {
            ActionState actionState = actionStates[0];
            Log.Debug(LogGroups.ActionStack, $"Removing action: {actionState}");
            actionStates.RemoveAt(0);

            return actionState;
        }
        
        /// <summary>
        /// Read-only view that exposes only whether any actions are queued.
        /// </summary>
        public interface IReadonly
        {
            bool IsEmpty();
        }        

        /// <summary>
        /// FlatBuffers table with zero fields, so no queue state is ever serialized.
        /// </summary>
        public struct FbActionStackDB : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActionStackDB GetRootAsFbActionStackDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbActionStackDB(_bb, new FbActionStackDB()); }
            /// <summary>
            /// Reads the root table offset stored at the buffer's current position and adds that
            /// position to find where the table starts.
            /// </summary>
            public static FbActionStackDB GetRootAsFbActionStackDB(FlatBuffers.ByteBuffer _bb, FbActionStackDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbActionStackDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// StartTable(0) declares a table with no fields.
            /// </summary>
            public static void StartFbActionStackDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(0); }
            public static FlatBuffers.Offset<ActionStackDB.FbActionStackDB> EndFbActionStackDB(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<ActionStackDB.FbActionStackDB>(o);
            }

            /// <summary>
            /// UnPack yields a fresh, empty ActionStackDB, and UnPackTo hands back its argument
            /// unchanged, because nothing was serialized.
            /// </summary>
            public ActionStackDB UnPack()
            {
                var _o = new ActionStackDB();
                return this.UnPackTo(_o);
            }
            public ActionStackDB UnPackTo(ActionStackDB _o) {
                return _o;
            }

            /// <summary>
            /// A null source gives the default offset. Otherwise an empty table is written,
            /// whatever actions are queued.
            /// </summary>
            public static FlatBuffers.Offset<ActionStackDB.FbActionStackDB> Pack(FlatBuffers.FlatBufferBuilder builder, ActionStackDB _o, IFlatBufferContext context) {
                if (_o == null) return new FlatBuffers.Offset<ActionStackDB.FbActionStackDB>();
                StartFbActionStackDB(builder);
                return EndFbActionStackDB(builder);
            }
        }
    }
}
