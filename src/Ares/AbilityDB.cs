using System;
using System.Collections.Generic;
using System.Linq;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public class AbilityDB : IWorldStateSystem, AbilityDB.IReadonly
    {
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle entHandle);
            bool HasAbilityInUse(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle, bool expectedToFind = true);
            Handle<AbilityInUse> FindAbilityInUseByDataId(EntityHandle ownerUnitHandle, string abilityDataId, bool expectToFind = true);
            string GetAbilityInUseDataId(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle);
            bool TryGetAbilityInUseDataId(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle, out string value,
                bool expectToFind = true);
            int GetVerifyHash(EntityHandle entHandle);
            IEnumerable<Handle<AbilityInUse>> GetAllAbilitiesInUse(EntityHandle entHandle);
            IEnumerable<EntityHandle> GetAllAbilityContexts();
            Handle<AbilityInUse> GetSelectedAbilityInUse(EntityHandle entHandle);
            bool TryGetStatusEffectsForAbilityInUse(EntityHandle ownerUnitHandle,
                Handle<AbilityInUse> abilityInUseHandle, out IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> value,
                bool expectedToFind = true);
            int GetAbilityCooldownTurnCount(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle);
            string GetAbilityBeingExecuted(EntityHandle unitHandle);
            void GetCurrentAbilityAndExecutor(out string abilityDataId, out EntityHandle executorHandle,
                out FixedPointy.FixVec2 abilityTargetPosition, out FixedPointy.FixVec2 abilityMovesToPosition);
            int GetManaCostAdjustment(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle);
            int GetAbilityInUseLocationIndex(EntityHandle entHandle, Handle<AbilityInUse> abilityInUse);
            Handle<AbilityInUse> GetAbilityInUseAtLocationIndex(EntityHandle entHandle, int slotIndex);
            int GetNumUpgrades(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle);
            IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle);
            IReadOnlyList<string> GetAbilitiesDraftedInRun(EntityHandle unitHandle);
            bool GetAbilityAscended(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle);
            bool TryGetAbilityInUseWillCrit(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, out bool value,
                bool expectToFind = false);
        }

        private int handleCounter = 0;
        private List<AbilityContext> abilityContexts = new List<AbilityContext>();
        private string currentlyExecutedAbilityId = string.Empty;
        private EntityHandle currentAbilityExecutorHandle = EntityHandle.InvalidEntity;
        private FixedPointy.FixVec2 currentAbilityTargetPosition = FixedPointy.FixVec2.Zero;
        private FixedPointy.FixVec2 currentAbilityMovesToPosition = FixedPointy.FixVec2.Zero;
        
        [WsNotCopied] private EntityHandleCache<AbilityContext> abilityContextsCache;
        
        public AbilityDB()
        {
            abilityContextsCache = new EntityHandleCache<AbilityContext>(InitCache);
        }

        public AbilityDB CopyTo(AbilityDB copyTo)
        {
            copyTo.abilityContextsCache.Clear();
            copyTo.handleCounter = this.handleCounter;
            copyTo.currentlyExecutedAbilityId = this.currentlyExecutedAbilityId;
            copyTo.currentAbilityExecutorHandle = this.currentAbilityExecutorHandle;
            copyTo.currentAbilityTargetPosition = this.currentAbilityTargetPosition;
            copyTo.currentAbilityMovesToPosition = this.currentAbilityMovesToPosition;
            
            this.abilityContexts.CopyTo(copyTo.abilityContexts);
            
            return copyTo;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.handleCounter);
            hash.AdvanceList(this.abilityContexts);
            hash.Advance(currentlyExecutedAbilityId);
            hash.Advance(currentAbilityExecutorHandle);
            hash.Advance(currentAbilityTargetPosition);
            hash.Advance(currentAbilityMovesToPosition);

            return hash.hash;
        }
        
        void InitCache()
        {
            foreach(var ability in this.abilityContexts)
            {
                this.abilityContextsCache.Add(ability.GetOwnerEntityHandle(), ability);
            }
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.Gameplay, !this.GetHasEntity(entHandle), "");
            AbilityContext abilityContext = new AbilityContext();
            abilityContext.SetOwnerEntityHandle(entHandle);
            abilityContexts.Add(abilityContext);
            this.abilityContextsCache.Add(abilityContext.GetOwnerEntityHandle(), abilityContext);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            var statusEffectContext = FindAbilityContext(entHandle, false);
            if (statusEffectContext != null)
            {
                this.abilityContexts.Remove(statusEffectContext);
                this.abilityContextsCache.Remove(statusEffectContext.GetOwnerEntityHandle());
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            return FindAbilityContext(entHandle, false)!=null;
        }

        private AbilityContext FindAbilityContext(EntityHandle entHandle, bool expectToFind = true)
        {
            var context = this.abilityContextsCache.Get(entHandle);
            Log.Assert(LogGroups.Engine, context != null || !expectToFind, entHandle.ToString());
            return context;
        }

        public IEnumerable<EntityHandle> GetAllAbilityContexts()
        {
            foreach (var stContext in this.abilityContexts)
            {
                yield return stContext.GetOwnerEntityHandle();
            }
        }

        public int GetVerifyHash(EntityHandle entHandle)
        {
            var context = FindAbilityContext(entHandle);
            return context?.GetVerifyHash(new VerifyHash(null)) ?? 0;
        }

        public Handle<AbilityInUse> AddAbilityInUse(EntityHandle entHandle, AbilityData abilityData, int reservedSlotIndex)
        {
            var context = FindAbilityContext(entHandle);
            if (context == null)
            {
                return Handle<AbilityInUse>.Invalid;
            }
            var addedHandle = new Handle<AbilityInUse>(this.handleCounter);
            this.handleCounter++;
            Log.Assert(LogGroups.Gameplay, reservedSlotIndex != -1, "");
            AbilityInUseState abilityInUse = new AbilityInUseState();
            abilityInUse.Setup(addedHandle, abilityData, reservedSlotIndex);
            context.AddAbilityInUseState(abilityInUse);
            return addedHandle;
        }
        
        public int GetAbilityInUseLocationIndex(EntityHandle entHandle, Handle<AbilityInUse> abilityInUse)
        {
            var context = FindAbilityContext(entHandle);
            if (context == null)
            {
                return -1;
            }

            return context.GetAbilityInUseLocationIndex(abilityInUse);
        }
        
        public Handle<AbilityInUse> GetAbilityInUseAtLocationIndex(EntityHandle entHandle, int slotIndex)
        {
            var context = FindAbilityContext(entHandle);
            if (context == null)
            {
                return Handle<AbilityInUse>.Invalid;
            }

            return context.GetAbilityInUseAtLocationIndex(slotIndex);
        }

        public bool TryRemoveAbilityInUse(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            bool res = false;
            var context = FindAbilityContext(entHandle);
            if (context != null)
            {
                res = context.TryRemoveAbilityInUseState(abilityInUseHandle);
            }
            return res;
        }

        public bool HasAbilityInUse(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle,
            bool expectedToFind = true)
        {
            bool res = false;
            var context = FindAbilityContext(entHandle, expectedToFind);
            if (context != null)
            {
                res = context.HasAbilityInUse(abilityInUseHandle, expectedToFind);
            }
            return res;
        }

        public string GetAbilityInUseDataId(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            var context = FindAbilityContext(entHandle);
            if (context == null)
            {
                return string.Empty;
            }
            return context.GetAbilityInUseDataId(abilityInUseHandle, true);
        }

        public bool TryGetAbilityInUseDataId(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle, out string value,
            bool expectToFind = true)
        {
            var context = FindAbilityContext(entHandle, expectToFind);
            value = context?.GetAbilityInUseDataId(abilityInUseHandle, expectToFind) ?? string.Empty;
            return !string.IsNullOrEmpty(value);
        }

        public Handle<AbilityInUse> FindAbilityInUseByDataId(EntityHandle ownerUnitHandle, string abilityDataId, bool expectToFind = true)
        {
            var context = FindAbilityContext(ownerUnitHandle, expectToFind);
            if (context == null)
            {
                return Handle<AbilityInUse>.Invalid;
            }
            return context.FindAbilityInUseByDataId(abilityDataId, expectToFind);
        }

        public IEnumerable<Handle<AbilityInUse>> GetAllAbilitiesInUse(EntityHandle ownerUnitHandle)
        {
            var context = FindAbilityContext(ownerUnitHandle);
            if (context == null)
            {
                return Array.Empty<Handle<AbilityInUse>>();
            }
            return context.GetAbilitiesInUse();
        }

        public void SetSelectedAbilityInUse(EntityHandle entHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            FindAbilityContext(entHandle)?.SetSelectedAbilityInUse(abilityInUseHandle);
        }

        public Handle<AbilityInUse> GetSelectedAbilityInUse(EntityHandle entHandle)
        {
            var context = FindAbilityContext(entHandle);
            if (context == null)
            {
                return Handle<AbilityInUse>.Invalid;
            }
            return context.GetSelectedAbilityInUse();
        }

        public bool TryAddStatusEffectStacksForAbilityInUse(EntityHandle ownerUnitHandle, Handle<AbilityInUse> abilityInUseHandle, Handle<StatusEffect> statusEffectInstanceHandle, int numStacksAdded)
        {
            bool res = false;
            var context = FindAbilityContext(ownerUnitHandle);
            if (context != null)
            {
                res = context.TryAddAbilityInUseStatusEffectStacks(abilityInUseHandle, statusEffectInstanceHandle, numStacksAdded);
            }
            return res;
        }

        public bool TryGetStatusEffectsForAbilityInUse(EntityHandle ownerUnitHandle, Handle<AbilityInUse> abilityInUseHandle, out IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> value,
            bool expectedToFind = true)
        {
            bool res = false;
            value = null;
            var context = FindAbilityContext(ownerUnitHandle, expectedToFind);
            if (context != null)
            {
                res = context.TryGetAbilityInUseStatusEffects(abilityInUseHandle, out value, expectedToFind);
            }
            return res;
        }
        
        public void SetAbilityCooldownTurnCount(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, int cooldownTurnCount)
        {
            FindAbilityContext(unitHandle)?.SetAbilityInUseCooldownTurnCount(abilityInUseHandle, cooldownTurnCount);
        }
        
        public int GetAbilityCooldownTurnCount(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            return FindAbilityContext(unitHandle)?.GetAbilityInUseCooldownTurnCount(abilityInUseHandle) ?? 0;
        }

        public bool TryReduceAbilityCooldown(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle,
            int turnCountToReduce, out int previousTurnCount, out int newTurnCount)
        {
            previousTurnCount = 0;
            newTurnCount = 0;
            var context = FindAbilityContext(unitHandle);
            if (context == null)
            {
                return false;
            }
            return context.TryReduceAbilityCooldown(abilityInUseHandle, turnCountToReduce, out previousTurnCount, out newTurnCount);
        }

        public void ResetAbilityCooldowns(EntityHandle unitHandle)
        {
            FindAbilityContext(unitHandle)?.ResetAbilityCooldowns();
        }

        public void SetManaCostAdjustment(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, int adjustmentAmount)
        {
            FindAbilityContext(unitHandle)?.SetManaCostAdjustment(abilityInUseHandle, adjustmentAmount);
        }

        public int GetManaCostAdjustment(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            var context = FindAbilityContext(unitHandle);
            if (context == null)
            {
                return 0;
            }
            
            return context.GetManaCostAdjustment(abilityInUseHandle);
        }

        public void ClearManaCostAdjustment(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            FindAbilityContext(unitHandle)?.ClearManaCostAdjustment(abilityInUseHandle);
        }

        public void ClearAllManaCostAdjustments()
        {
            foreach (var ability in this.abilityContexts.ToList())
            {
                ability.ClearAllManaCostAdjustments();
            }
        }

        public void ClearAllManaCostAdjustments(EntityHandle unitHandle)
        {
            FindAbilityContext(unitHandle)?.ClearAllManaCostAdjustments();
        }

        public void SetAbilityBeingExecuted(EntityHandle unitHandle, string abilityDataId, FixedPointy.FixVec2 setCurrentAbilityTargetPosition, FixedPointy.FixVec2 setCurrentAbilityMovesToPosition)
        {
            
            this.currentlyExecutedAbilityId = abilityDataId;
            this.currentAbilityExecutorHandle = unitHandle;
            this.currentAbilityTargetPosition = setCurrentAbilityTargetPosition;
            this.currentAbilityMovesToPosition = setCurrentAbilityMovesToPosition;
            FindAbilityContext(unitHandle)?.SetAbilityBeingExecuted(abilityDataId);
        }

        public void ClearAbilityBeingExecuted(EntityHandle unitHandle)
        {
            this.currentlyExecutedAbilityId = string.Empty;
            this.currentAbilityExecutorHandle = EntityHandle.InvalidEntity;
            this.currentAbilityTargetPosition = FixedPointy.FixVec2.Zero;
            this.currentAbilityMovesToPosition = FixedPointy.FixVec2.Zero;
            FindAbilityContext(unitHandle)?.ClearAbilityBeingExecuted();
        }

        public void GetCurrentAbilityAndExecutor(out string abilityDataId, out EntityHandle executorHandle, out FixedPointy.FixVec2 abilityTargetPosition, out FixedPointy.FixVec2 abilityMovesToPosition)
        {
            abilityDataId = this.currentlyExecutedAbilityId;
            executorHandle = this.currentAbilityExecutorHandle;
            abilityTargetPosition = this.currentAbilityTargetPosition;
            abilityMovesToPosition = this.currentAbilityMovesToPosition;
        }

        public string GetAbilityBeingExecuted(EntityHandle unitHandle)
        {
            var context = FindAbilityContext(unitHandle);
            if (context == null)
            {
                return string.Empty;
            }
            return context.GetAbilityBeingExecuted();
        }

        public void RegisterUpgrade(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, string upgradeGuid, RarityType rarity)
        {
            FindAbilityContext(unitHandle)?.RegisterUpgrade(abilityInUseHandle, upgradeGuid, rarity);
        }
        
        public int GetNumUpgrades(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            var context = FindAbilityContext(unitHandle);
            if (context == null)
            {
                return 0;
            }
            return context.GetNumUpgrades(abilityInUseHandle);
        }
        
        public IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            var context = FindAbilityContext(unitHandle);
            if (context == null)
            {
                return new List<AbilityUpgradeState.IReadonly>();
            }
            return context.GetUpgrades(abilityInUseHandle);
        }

        public IReadOnlyList<string> GetAbilitiesDraftedInRun(EntityHandle unitHandle)
        {
            return FindAbilityContext(unitHandle)?.GetAbilitiesDraftedInRun() ?? Array.Empty<string>();
        }
        
        public void AddAbilityDraftedInRun(EntityHandle unitHandle, string abilityDataId)
        {
            FindAbilityContext(unitHandle)?.AddAbilityDraftedInRun(abilityDataId);
        }

        public void ClearAbilitiesDraftedInRun(EntityHandle unitHandle)
        {
            FindAbilityContext(unitHandle)?.ClearAbilitiesDraftedInRun();
        }
        
        public bool GetAbilityAscended(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle)
        {
            return FindAbilityContext(unitHandle)?.GetAbilityAscended(abilityInUseHandle) ?? false;
        }
        
        public void SetAbilityAscended(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle) {
            FindAbilityContext(unitHandle)?.SetAbilityAscended(abilityInUseHandle);
        }
        
        public bool TryGetAbilityInUseWillCrit(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, out bool value, bool expectToFind = false)
        {
            bool result = false;
            value = false;
            var context = FindAbilityContext(unitHandle, expectToFind);
            if (context != null && context.TryGetWillCrit(abilityInUseHandle, out var willCrit, expectToFind))
            {
                value = willCrit;
                result = true;
            }
            return result;
        }

        public void SetAbilityInUseWillCrit(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle,
            bool expectToFind = true)
        {
            SetAbilityInUseWillCrit(unitHandle, abilityInUseHandle, true, expectToFind);
        }

        public void ClearAbilityInUseWillCrit(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, bool expectToFind = false)
        {
            SetAbilityInUseWillCrit(unitHandle, abilityInUseHandle, false, expectToFind);
        }
        
        public void ClearWillCritForAllAbilities(EntityHandle unitHandle)
        {
            var context = FindAbilityContext(unitHandle);
            if (context != null)
            {
                context.ClearWillCritForAllAbilities();
            }
        }

        private void SetAbilityInUseWillCrit(EntityHandle unitHandle, Handle<AbilityInUse> abilityInUseHandle, bool value,
            bool expectToFind)
        {
            var context = FindAbilityContext(unitHandle, expectToFind);
            if (context != null)
            {
                context.SetWillCrit(abilityInUseHandle, value, expectToFind);
            }
        }

        
        public struct FbAbilityDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAbilityDB GetRootAsFbAbilityDB(ByteBuffer _bb) { return GetRootAsFbAbilityDB(_bb, new FbAbilityDB()); }
            public static FbAbilityDB GetRootAsFbAbilityDB(ByteBuffer _bb, FbAbilityDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbAbilityDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public int HandleCounter { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public AbilityContext.FbAbilityContext? AbilityContexts(int j) { int o = __p.__offset(6); return o != 0 ? (AbilityContext.FbAbilityContext?)(new AbilityContext.FbAbilityContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int AbilityContextsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string CurrentlyExecutedAbilityId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetCurrentlyExecutedAbilityIdBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
            public ArraySegment<byte>? GetCurrentlyExecutedAbilityIdBytes() { return __p.__vector_as_arraysegment(8); }
#endif
            public byte[] GetCurrentlyExecutedAbilityIdArray() { return __p.__vector_as_array<byte>(8); }
            public EntityHandle.FbEntityHandle? CurrentAbilityExecutorHandle { get { int o = __p.__offset(10); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? CurrentAbilityTargetPosition { get { int o = __p.__offset(12); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? CurrentAbilityMovesToPosition { get { int o = __p.__offset(14); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static Offset<AbilityDB.FbAbilityDB> CreateFbAbilityDB(FlatBufferBuilder builder, IFlatBufferContext context, int handleCounter = 0, VectorOffset abilityContextsOffset = default(VectorOffset), StringOffset currentlyExecutedAbilityIdOffset = default(StringOffset), EntityHandle currentAbilityExecutorHandle = default(EntityHandle), FixedPointy.FixVec2 currentAbilityTargetPosition = default(FixedPointy.FixVec2), FixedPointy.FixVec2 currentAbilityMovesToPosition = default(FixedPointy.FixVec2)) {
                builder.StartTable(6);
                AddCurrentAbilityMovesToPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, currentAbilityMovesToPosition, context));
                AddCurrentAbilityTargetPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, currentAbilityTargetPosition, context));
                AddCurrentAbilityExecutorHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, currentAbilityExecutorHandle, context));
                AddCurrentlyExecutedAbilityId(builder, currentlyExecutedAbilityIdOffset);
                AddAbilityContexts(builder, abilityContextsOffset);
                AddHandleCounter(builder, handleCounter);
                return EndFbAbilityDB(builder);
            }

            public static void StartFbAbilityDB(FlatBufferBuilder builder) { builder.StartTable(6); }
            public static void AddHandleCounter(FlatBufferBuilder builder, int handleCounter) { builder.AddInt(0, handleCounter, 0); }
            public static void AddAbilityContexts(FlatBufferBuilder builder, VectorOffset abilityContextsOffset) { builder.AddOffset(1, abilityContextsOffset.Value, 0); }
            public static VectorOffset CreateAbilityContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityContext.FbAbilityContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateAbilityContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityContext.FbAbilityContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAbilityContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddCurrentlyExecutedAbilityId(FlatBufferBuilder builder, StringOffset currentlyExecutedAbilityIdOffset) { builder.AddOffset(2, currentlyExecutedAbilityIdOffset.Value, 0); }
            public static void AddCurrentAbilityExecutorHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> currentAbilityExecutorHandleOffset) { builder.AddStruct(3, currentAbilityExecutorHandleOffset.Value, 0); }
            public static void AddCurrentAbilityTargetPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> currentAbilityTargetPositionOffset) { builder.AddStruct(4, currentAbilityTargetPositionOffset.Value, 0); }
            public static void AddCurrentAbilityMovesToPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> currentAbilityMovesToPositionOffset) { builder.AddStruct(5, currentAbilityMovesToPositionOffset.Value, 0); }
            public static Offset<AbilityDB.FbAbilityDB> EndFbAbilityDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<AbilityDB.FbAbilityDB>(o);
            }
            public AbilityDB UnPack() {
                var _o = new AbilityDB();
                this.UnPackTo(_o);
                return _o;
            }
            public AbilityDB UnPackTo(AbilityDB _o) {
                _o.handleCounter = this.HandleCounter;
                _o.abilityContextsCache.Clear();
                _o.abilityContexts = new List<AbilityContext>();
                for (var _j = 0; _j < this.AbilityContextsLength; ++_j) {_o.abilityContexts.Add(this.AbilityContexts(_j).HasValue ? this.AbilityContexts(_j).Value.UnPack() : null);}
                _o.currentlyExecutedAbilityId = this.CurrentlyExecutedAbilityId;
                _o.currentAbilityExecutorHandle = this.CurrentAbilityExecutorHandle.HasValue ? this.CurrentAbilityExecutorHandle.Value.UnPack() : default(EntityHandle);
                _o.currentAbilityTargetPosition = this.CurrentAbilityTargetPosition.HasValue ? this.CurrentAbilityTargetPosition.Value.UnPack() : default(FixedPointy.FixVec2);
                _o.currentAbilityMovesToPosition = this.CurrentAbilityMovesToPosition.HasValue ? this.CurrentAbilityMovesToPosition.Value.UnPack() : default(FixedPointy.FixVec2);
                return _o;
            }
            public static Offset<AbilityDB.FbAbilityDB> Pack(FlatBufferBuilder builder, AbilityDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<AbilityDB.FbAbilityDB>);
                var _abilityContexts = default(VectorOffset);
                if (_o.abilityContexts != null) {
                  var __abilityContexts = new Offset<LansaLix.Ares.AbilityContext.FbAbilityContext>[_o.abilityContexts.Count];
                  for (var _j = 0; _j < __abilityContexts.Length; ++_j) { __abilityContexts[_j] = AbilityContext.FbAbilityContext.Pack(builder, _o.abilityContexts[_j], context); }
                  _abilityContexts = CreateAbilityContextsVector(builder, context, __abilityContexts);
                }
                var _currentlyExecutedAbilityId = _o.currentlyExecutedAbilityId == null ? default(StringOffset) : builder.CreateString(_o.currentlyExecutedAbilityId);
                return CreateFbAbilityDB(
                  builder, context,
                  _o.handleCounter,
                  _abilityContexts,
                  _currentlyExecutedAbilityId,
                  _o.currentAbilityExecutorHandle,
                  _o.currentAbilityTargetPosition,
                  _o.currentAbilityMovesToPosition);
            }
        }

    }
}
