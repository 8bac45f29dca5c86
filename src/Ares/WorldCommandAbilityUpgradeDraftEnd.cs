namespace LansaLix.Ares
{
    using System;
    using FlatBuffers;
    using LansaLix.Ares.SharedSOs;

    /// <summary>
    /// Ends the ability upgrade draft and applies the chosen upgrade to the ability
    /// </summary>
    public class WorldCommandAbilityUpgradeDraftEnd : WorldCommand
    {
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private WorldHandle.Handle<WorldHandle.AbilityInUse> upgradeAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
        private string newAbilityUpgradeGuid = string.Empty;
        private bool bypassDraft = false;

        public WorldCommandAbilityUpgradeDraftEnd() { }

        public WorldCommandAbilityUpgradeDraftEnd(EntityHandle setEntityHandle, EntityHandle setInteractableHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> setUpgradeAbilityHandle, string setNewAbilityUpgradeGuid, bool setBypassDraft = false)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setUpgradeAbilityHandle.IsValid);

            entityHandle = setEntityHandle;
            interactableHandle = setInteractableHandle;
            upgradeAbilityHandle = setUpgradeAbilityHandle;
            newAbilityUpgradeGuid = setNewAbilityUpgradeGuid;
            bypassDraft = setBypassDraft;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            var abilityDBReadonly = worldStateRo.GetAbilityDBRo();

            if (bypassDraft)
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandAbilityUpgradeDraftEnd: bypassDraft not allowed from client [DDI] {entityHandle}");
                return false;
            }

            AbilityUpgradeData abilityUpgradeData;
            if (!assetLibrary.TryGetData(newAbilityUpgradeGuid, out abilityUpgradeData, false))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandAbilityUpgradeDraftEnd: newAbilityUpgradeGuid not found [DDI] {newAbilityUpgradeGuid}");
                return false;
            }

            if (!abilityDBReadonly.HasAbilityInUse(entityHandle, upgradeAbilityHandle, false))
            {
                Log.Warning(LogGroups.Gameplay, $"WorldCommandAbilityUpgradeDraftEnd: upgradeAbilityHandle not found [DDI] {upgradeAbilityHandle}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDB = worldState.GetAbilityDB();
            if (AbilityDraftHelper.AbilityUpgradeDraftEnd(entityHandle, interactableHandle, newAbilityUpgradeGuid, out var choice, worldState)
                || this.bypassDraft)
            {
                if (assetLibrary.TryGetData(newAbilityUpgradeGuid, out AbilityUpgradeData abilityUpgradeData, true))
                {
                    AbilityDBHelper.ApplyAbilityUpgrade(entityHandle, upgradeAbilityHandle, abilityUpgradeData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0}-EntityHandle:{1}-InteractableHandle:{2}-UpgradeAbilityHandle:{3}-NewAbilityUpgradeGuid:{4}", nameof(WorldCommandAbilityUpgradeDraftEnd), entityHandle, interactableHandle, upgradeAbilityHandle, newAbilityUpgradeGuid);
        }

        public struct FbWorldCommandAbilityUpgradeDraftEnd : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd GetRootAsFbWorldCommandAbilityUpgradeDraftEnd(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbilityUpgradeDraftEnd(_bb, new WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd()); }
            public static WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd GetRootAsFbWorldCommandAbilityUpgradeDraftEnd(ByteBuffer _bb, WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public LansaLix.Ares.FbHandleAbilityInUse? UpgradeAbilityHandle { get { int o = __p.__offset(8); return o != 0 ? (LansaLix.Ares.FbHandleAbilityInUse?)(new LansaLix.Ares.FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string NewAbilityUpgradeGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetNewAbilityUpgradeGuidBytes() { return __p.__vector_as_span(10); }
#else
            public ArraySegment<byte>? GetNewAbilityUpgradeGuidBytes() { return __p.__vector_as_arraysegment(10); }
#endif
            public byte[] GetNewAbilityUpgradeGuidArray() { return __p.__vector_as_array<byte>(10); }
            public bool BypassDraft { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            public static FlatBuffers.Offset<WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd> CreateFbWorldCommandAbilityUpgradeDraftEnd(FlatBufferBuilder builder, IFlatBufferContext context,
               LansaLix.Ares.EntityHandle entityHandle = default(LansaLix.Ares.EntityHandle),
               LansaLix.Ares.EntityHandle interactableHandle = default(LansaLix.Ares.EntityHandle),
               LansaLix.Ares.FbHandleAbilityInUseT upgradeAbilityHandle = null,
               StringOffset newAbilityUpgradeGuidOffset = default(StringOffset),
               bool bypassDraft = false)
            {
                builder.StartTable(5);
                WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.AddNewAbilityUpgradeGuid(builder, newAbilityUpgradeGuidOffset);
                WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.AddUpgradeAbilityHandle(builder, LansaLix.Ares.FbHandleAbilityInUse.Pack(builder, upgradeAbilityHandle, context));
                WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.AddInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
                WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.AddBypassDraft(builder, bypassDraft);
                return WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.EndFbWorldCommandAbilityUpgradeDraftEnd(builder);
            }

            public static void StartFbWorldCommandAbilityUpgradeDraftEnd(FlatBufferBuilder builder) { builder.StartTable(5); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static void AddUpgradeAbilityHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.FbHandleAbilityInUse> upgradeAbilityHandleOffset) { builder.AddStruct(2, upgradeAbilityHandleOffset.Value, 0); }
            public static void AddNewAbilityUpgradeGuid(FlatBufferBuilder builder, StringOffset newAbilityUpgradeGuidOffset) { builder.AddOffset(3, newAbilityUpgradeGuidOffset.Value, 0); }
            public static void AddBypassDraft(FlatBufferBuilder builder, bool bypassDraft) { builder.AddBool(4, bypassDraft, default(bool)); }
            public static Offset<WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd> EndFbWorldCommandAbilityUpgradeDraftEnd(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd>(o);
            }
            public WorldCommandAbilityUpgradeDraftEnd UnPack()
            {
                var _o = new WorldCommandAbilityUpgradeDraftEnd();
                this.UnPackTo(_o);
                return _o;
            }

            public WorldCommandAbilityUpgradeDraftEnd UnPackTo(WorldCommandAbilityUpgradeDraftEnd _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.upgradeAbilityHandle = (WorldHandle.Handle<WorldHandle.AbilityInUse>)(this.UpgradeAbilityHandle.HasValue ? this.UpgradeAbilityHandle.Value.UnPack() : null);
                _o.newAbilityUpgradeGuid = this.NewAbilityUpgradeGuid;
                _o.bypassDraft = this.BypassDraft;
                return _o;
            }

            public static FlatBuffers.Offset<WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd> Pack(FlatBufferBuilder builder, WorldCommandAbilityUpgradeDraftEnd _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd>);
                var _newAbilityUpgradeGuid = _o.newAbilityUpgradeGuid == null ? default(StringOffset) : builder.CreateString(_o.newAbilityUpgradeGuid);
                return CreateFbWorldCommandAbilityUpgradeDraftEnd(
                    builder,
                    context,
                    _o.entityHandle,
                    _o.interactableHandle,
                    (LansaLix.Ares.FbHandleAbilityInUseT)_o.upgradeAbilityHandle,
                    _newAbilityUpgradeGuid,
                    _o.bypassDraft);
            }
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAbilityUpgradeDraftEnd;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityHandle;
        }
    }
}
