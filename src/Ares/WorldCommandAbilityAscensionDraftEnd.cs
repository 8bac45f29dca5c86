using System;
using FlatBuffers;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class WorldCommandAbilityAscensionDraftEnd : WorldCommand
    {
        private EntityHandle draftingUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private string newAbilityDataId = string.Empty;
        private WorldHandle.Handle<WorldHandle.AbilityInUse> abilityToReplace = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;

        public WorldCommandAbilityAscensionDraftEnd() { }

        public WorldCommandAbilityAscensionDraftEnd(
            EntityHandle setDraftingUnitHandle,
            EntityHandle setInteractableHandle,
            string setNewAbilityDataId,
            WorldHandle.Handle<WorldHandle.AbilityInUse> setAbilityToReplace)
        {
            Log.Assert(LogGroups.Gameplay, setDraftingUnitHandle.IsValid, "Expected setDraftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrEmpty(setNewAbilityDataId), "Expected setNewAbilityDataId to be valid");
            Log.Assert(LogGroups.Gameplay, setAbilityToReplace.IsValid, "Expected setAbilityToReplace to be valid");

            draftingUnitHandle = setDraftingUnitHandle;
            interactableHandle = setInteractableHandle;
            newAbilityDataId = setNewAbilityDataId;
            abilityToReplace = setAbilityToReplace;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAbilityAscensionDraftEnd;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return draftingUnitHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo,
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            var interactableRo = worldStateRo.GetInteractableDBRo();
            var abilityRo = worldStateRo.GetAbilityDBRo();

            if (!interactableRo.GetHasEntity(interactableHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandAbilityAscensionDraftEnd: interactable not found [DDI] {interactableHandle}");
                return false;
            }

            // Check new ability to ascend to
            AbilityData abilityData;
            if (!assetLibrary.TryGetData(newAbilityDataId, out abilityData, false))
            {
                Log.MaliciousBytesError(LogType.Error, "WorldCommandAbilityAscensionDraftEnd: newAbilityDataId not found [DDI] " + newAbilityDataId);
                return false;
            }
            
            if (!abilityRo.HasAbilityInUse(draftingUnitHandle, abilityToReplace, false))
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandAbilityAscensionDraftEnd: abilityToReplace not found [DDI] {abilityToReplace}");
                return false;
            }

            return true;
        }
        
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // End ability ascension draft
            if (AbilityAscensionDraftHelper.AbilityAscensionDraftEnd(draftingUnitHandle, interactableHandle, newAbilityDataId, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                // Get ability data
                if (assetLibrary.TryGetData(newAbilityDataId, out AbilityData abilityData, true))
                {  
                    // Upgrade ability
                    AbilityAscensionHelper.AscendAbility(draftingUnitHandle, interactableHandle, abilityToReplace, abilityData, worldEngine, worldState,
                        assetLibrary, worldStateChanges);
                }
            }
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandAbilityAscensionDraftEnd)}-DraftingUnitHandle:{draftingUnitHandle}-InteractableHandle:{interactableHandle}-NewAbilityDataId:{newAbilityDataId}-AbilityToReplace:{abilityToReplace}";
        }

        public struct FbWorldCommandAbilityAscensionDraftEnd : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandAbilityAscensionDraftEnd GetRootAsFbWorldCommandAbilityAscensionDraftEnd(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbilityAscensionDraftEnd(_bb, new FbWorldCommandAbilityAscensionDraftEnd()); }
            public static FbWorldCommandAbilityAscensionDraftEnd GetRootAsFbWorldCommandAbilityAscensionDraftEnd(ByteBuffer _bb, FbWorldCommandAbilityAscensionDraftEnd obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandAbilityAscensionDraftEnd __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? DraftingUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string NewAbilityDataId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetNewAbilityDataIdBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
            public ArraySegment<byte>? GetNewAbilityDataIdBytes() { return __p.__vector_as_arraysegment(8); }
#endif
            public byte[] GetNewAbilityDataIdArray() { return __p.__vector_as_array<byte>(8); }
            public FbHandleAbilityInUse? AbilityToReplace { get { int o = __p.__offset(10); return o != 0 ? (FbHandleAbilityInUse?)(new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            
            public static Offset<FbWorldCommandAbilityAscensionDraftEnd> CreateFbWorldCommandAbilityAscensionDraftEnd(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle draftingUnitHandle = default,
                EntityHandle interactableHandle = default,
                StringOffset newAbilityDataIdOffset = default,
                FbHandleAbilityInUseT abilityToReplace = null)
            {
                builder.StartTable(4);
                FbWorldCommandAbilityAscensionDraftEnd.AddAbilityToReplace(builder, FbHandleAbilityInUse.Pack(builder, abilityToReplace, context));
                FbWorldCommandAbilityAscensionDraftEnd.AddNewAbilityDataId(builder, newAbilityDataIdOffset);
                FbWorldCommandAbilityAscensionDraftEnd.AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
                FbWorldCommandAbilityAscensionDraftEnd.AddDraftingUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftingUnitHandle, context));
                return FbWorldCommandAbilityAscensionDraftEnd.EndFbWorldCommandAbilityAscensionDraftEnd(builder);
            }
            public static void StartFbWorldCommandAbilityAscensionDraftEnd(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddDraftingUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftingUnitHandleOffset) { builder.AddStruct(0, draftingUnitHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static void AddNewAbilityDataId(FlatBufferBuilder builder, StringOffset newAbilityDataIdOffset) { builder.AddOffset(2, newAbilityDataIdOffset.Value, 0); }
            public static void AddAbilityToReplace(FlatBufferBuilder builder, Offset<FbHandleAbilityInUse> abilityToReplaceOffset) { builder.AddStruct(3, abilityToReplaceOffset.Value, 0); }
            public static Offset<FbWorldCommandAbilityAscensionDraftEnd> EndFbWorldCommandAbilityAscensionDraftEnd(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandAbilityAscensionDraftEnd>(o);
            }

            public WorldCommandAbilityAscensionDraftEnd UnPack()
            {
                var _o = new WorldCommandAbilityAscensionDraftEnd();
                this.UnPackTo(_o);
                return _o;
            }

            public WorldCommandAbilityAscensionDraftEnd UnPackTo(WorldCommandAbilityAscensionDraftEnd _o)
            {
                _o.draftingUnitHandle = this.DraftingUnitHandle.HasValue ? this.DraftingUnitHandle.Value.UnPack() : new EntityHandle();
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new EntityHandle();
                _o.newAbilityDataId = this.NewAbilityDataId;
                _o.abilityToReplace = this.AbilityToReplace.HasValue ? this.AbilityToReplace.Value.UnPack() : null;
                return _o;
            }

            public static Offset<FbWorldCommandAbilityAscensionDraftEnd> Pack(FlatBufferBuilder builder, WorldCommandAbilityAscensionDraftEnd _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandAbilityAscensionDraftEnd>);
                var _newAbilityDataId = _o.newAbilityDataId == null ? default(StringOffset) : builder.CreateString(_o.newAbilityDataId);
                return CreateFbWorldCommandAbilityAscensionDraftEnd(
                    builder,
                    context,
                    _o.draftingUnitHandle,
                    _o.interactableHandle,
                    _newAbilityDataId,
                    _o.abilityToReplace);
            }
        }
    }
}
