/*
 * Carries a client's character-customization edits for one player unit: skin tone, hairstyle, hair
 * tints and face decals. Each part is paired with a HasValue flag, so one command can change any
 * subset. The nested struct reads these fields and flags from a serialized table, and Pack/UnPack
 * convert between it and the command object. Every client-sent command is accepted without content
 * checks. Resolve applies each flagged part in turn, looking up hair and decal assets, clamping
 * decal scale and falling back to default decals when any decal id is unknown, and always ends by
 * appending a WorldStateChangeCharacterCustomizationSet.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;

using LansaLix;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class WorldCommandSetPlayerCustomization : WorldCommand
    {
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Each flag says whether its paired value is applied in Resolve, because a value's default
        /// cannot mean "unchanged"; for hairGuid, an empty string with the flag set means clear the
        /// hairstyle.
        /// </summary>
        private bool skinToneHasValue = false;
        private FixColor3 skinTone = FixColor3.White;
        private bool hairGuidHasValue = false;
        private string hairGuid = string.Empty;
        private bool hairTintsHasValue = false;
        /// <summary>
        /// Both lists start non-null, so Pack writes both vectors even when their flags are false.
        /// </summary>
        private List<FixColor3> hairTints = new List<FixColor3>();
        private bool newFaceDecalsHasValue = false;
        private List<CharacterFaceDecalPlacement> newFaceDecals = new List<CharacterFaceDecalPlacement>();

        public WorldCommandSetPlayerCustomization()
        {
        }

        /// <summary>
        /// An argument left null leaves its part unchanged, while any non-null value sets its flag;
        /// e.g. setHairGuid "" flags hair and makes Resolve clear the hairstyle, whereas null
        /// leaves hair alone.
        /// </summary>
        public WorldCommandSetPlayerCustomization(
            EntityHandle setPlayerUnitHandle,
            FixColor3? setSkinTone = null,
            string setHairGuid = null,
            IReadOnlyCollection<FixColor3> setNewHairTints = null,
            IReadOnlyCollection<CharacterFaceDecalPlacement> setNewFaceDecals = null)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid.");

            // Tints must be non-empty only when a hairstyle guid is also given; tints passed alone
            // may be empty.
            if (!string.IsNullOrEmpty(setHairGuid) && setNewHairTints != null)
            {
                Log.Assert(LogGroups.Gameplay, setNewHairTints.Count > 0, "Expected setNewHairTints to be non-empty.");
            }

            playerUnitHandle = setPlayerUnitHandle;
            if (setSkinTone.HasValue) { skinTone = setSkinTone.Value; skinToneHasValue = true; }
            if (setHairGuid != null) { hairGuid = setHairGuid; hairGuidHasValue = true; }
            // AddRange copies the elements into the command's own list, so later changes to the
            // caller's collection are not seen here.
            if (setNewHairTints != null) { hairTints.AddRange(setNewHairTints); hairTintsHasValue = true; }
            if (setNewFaceDecals != null) { newFaceDecals.AddRange(setNewFaceDecals); newFaceDecalsHasValue = true; }
        }

        public struct FbWorldCommandSetPlayerCustomization : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetPlayerCustomization GetRootAsFbWorldCommandSetPlayerCustomization(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetPlayerCustomization(_bb, new FbWorldCommandSetPlayerCustomization()); }
            public static FbWorldCommandSetPlayerCustomization GetRootAsFbWorldCommandSetPlayerCustomization(ByteBuffer _bb, FbWorldCommandSetPlayerCustomization obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSetPlayerCustomization __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slots run from 4 to 20 in steps of 2, one per field index 0–8; each value and its
            /// flag sit in adjacent slots.
            /// </summary>
            public FixColor3.FbFixColor3? SkinTone { get { int o = __p.__offset(6); return o != 0 ? (FixColor3.FbFixColor3?)(new FixColor3.FbFixColor3()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool SkinToneHasValue { get { int o = __p.__offset(8); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public string HairGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetHairGuidBytes() { return __p.__vector_as_arraysegment(10); }
            public byte[] GetHairGuidArray() { return __p.__vector_as_array<byte>(10); }
            public bool HairGuidHasValue { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            /// <summary>
            /// Hair tints are an inline struct vector with 12-byte elements, so element j lies at
            /// vector start plus j*12; j must be below HairTintsLength.
            /// </summary>
            public FixColor3.FbFixColor3? HairTints(int j) { int o = __p.__offset(14); return o != 0 ? (FixColor3.FbFixColor3?)(new FixColor3.FbFixColor3()).__assign(__p.__vector(o) + j * 12, __p.bb) : null; }
            public int HairTintsLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
            public bool HairTintsHasValue { get { int o = __p.__offset(16); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            /// <summary>
            /// Decals are tables, so the vector holds 4-byte offsets and each element is reached
            /// through __indirect.
            /// </summary>
            public CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement? NewFaceDecals(int j) { int o = __p.__offset(18); return o != 0 ? (CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement?)(new CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int NewFaceDecalsLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
            public bool NewFaceDecalsHasValue { get { int o = __p.__offset(20); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            /// <summary>
            /// Strings and vectors must be finished before this call opens the table; the two
            /// structs are written inline while it is open.
            /// </summary>
            public static Offset<FbWorldCommandSetPlayerCustomization> CreateFbWorldCommandSetPlayerCustomization(FlatBufferBuilder builder,
                IFlatBufferContext context,
                LansaLix.Ares.EntityHandle playerUnitHandle = default(LansaLix.Ares.EntityHandle),
                FixColor3 skinTone = default(FixColor3),
                bool skinToneHasValue = false,
                StringOffset hairGuidOffset = default(StringOffset),
                bool hairGuidHasValue = false,
                VectorOffset hairTintsOffset = default(VectorOffset),
                bool hairTintsHasValue = false,
                VectorOffset newFaceDecalsOffset = default(VectorOffset),
                bool newFaceDecalsHasValue = false)
            {
                // Nine slots, one per field index 0–8 used by the Add methods.
                builder.StartTable(9);
                FbWorldCommandSetPlayerCustomization.AddNewFaceDecals(builder, newFaceDecalsOffset);
                FbWorldCommandSetPlayerCustomization.AddHairTints(builder, hairTintsOffset);
                FbWorldCommandSetPlayerCustomization.AddHairGuid(builder, hairGuidOffset);
                // The skin tone struct is written even when skinToneHasValue is false, so a reader
                // must check the flag rather than the field's presence.
                FbWorldCommandSetPlayerCustomization.AddSkinTone(builder, FixColor3.FbFixColor3.Pack(builder, skinTone, context));
                FbWorldCommandSetPlayerCustomization.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
                FbWorldCommandSetPlayerCustomization.AddNewFaceDecalsHasValue(builder, newFaceDecalsHasValue);
                FbWorldCommandSetPlayerCustomization.AddHairTintsHasValue(builder, hairTintsHasValue);
                FbWorldCommandSetPlayerCustomization.AddHairGuidHasValue(builder, hairGuidHasValue);
                FbWorldCommandSetPlayerCustomization.AddSkinToneHasValue(builder, skinToneHasValue);
                return FbWorldCommandSetPlayerCustomization.EndFbWorldCommandSetPlayerCustomization(builder);
            }

            public static void StartFbWorldCommandSetPlayerCustomization(FlatBufferBuilder builder) { builder.StartTable(9); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddSkinTone(FlatBufferBuilder builder, Offset<FixColor3.FbFixColor3> skinToneOffset) { builder.AddStruct(1, skinToneOffset.Value, 0); }
            /// <summary>
            /// AddBool with a default of false omits false flags unless the builder forces
            /// defaults, and the flag getters return false for an absent slot, so both ends agree.
            /// </summary>
            public static void AddSkinToneHasValue(FlatBufferBuilder builder, bool skinToneHasValue) { builder.AddBool(2, skinToneHasValue, false); }
            public static void AddHairGuid(FlatBufferBuilder builder, StringOffset hairGuidOffset) { builder.AddOffset(3, hairGuidOffset.Value, 0); }
            public static void AddHairGuidHasValue(FlatBufferBuilder builder, bool hairGuidHasValue) { builder.AddBool(4, hairGuidHasValue, false); }
            public static void AddHairTints(FlatBufferBuilder builder, VectorOffset hairTintsOffset) { builder.AddOffset(5, hairTintsOffset.Value, 0); }
            /// <summary>
            /// Element size 12 and alignment 4 match the 12-byte stride read by HairTints.
            /// </summary>
            public static void StartHairTintsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(12, numElems, 4); }
            public static void AddHairTintsHasValue(FlatBufferBuilder builder, bool hairTintsHasValue) { builder.AddBool(6, hairTintsHasValue, false); }
            public static void AddNewFaceDecals(FlatBufferBuilder builder, VectorOffset newFaceDecalsOffset) { builder.AddOffset(7, newFaceDecalsOffset.Value, 0); }
            /// <summary>
            /// Offsets are added last to first because the builder writes back to front, which
            /// leaves the vector in the array's original order.
            /// </summary>
            public static VectorOffset CreateNewFaceDecalsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole offset array with one Add call instead of the reversed loop.
            /// </summary>
            public static VectorOffset CreateNewFaceDecalsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartNewFaceDecalsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddNewFaceDecalsHasValue(FlatBufferBuilder builder, bool newFaceDecalsHasValue) { builder.AddBool(8, newFaceDecalsHasValue, false); }
            public static Offset<FbWorldCommandSetPlayerCustomization> EndFbWorldCommandSetPlayerCustomization(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetPlayerCustomization>(o);
            }
            public WorldCommandSetPlayerCustomization UnPack()
            {
                var _o = new WorldCommandSetPlayerCustomization();
                return this.UnPackTo(_o);
            }
            public WorldCommandSetPlayerCustomization UnPackTo(WorldCommandSetPlayerCustomization _o)
            {
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                // An absent tone becomes default(FixColor3), not the White used by the field
                // initializer.
                _o.skinTone = SkinTone.HasValue ? SkinTone.Value.UnPack() : default(FixColor3);
                _o.skinToneHasValue = SkinToneHasValue;
                // May become null when absent; Resolve reads it only when the flag is set, and
                // treats null like empty by clearing the hairstyle.
                _o.hairGuid = HairGuid;
                _o.hairGuidHasValue = HairGuidHasValue;
                // New lists replace the existing ones, so unpacking into a reused object does not
                // append to its old contents.
                _o.hairTints = new List<FixColor3>();
                for (var _j = 0; _j < HairTintsLength; ++_j) { _o.hairTints.Add(this.HairTints(_j).HasValue ? this.HairTints(_j).Value.UnPack() : default(FixColor3)); }
                _o.hairTintsHasValue = HairTintsHasValue;
                _o.newFaceDecals = new List<CharacterFaceDecalPlacement>();
                for (var _j = 0; _j < NewFaceDecalsLength; ++_j) { _o.newFaceDecals.Add(this.NewFaceDecals(_j).HasValue ? this.NewFaceDecals(_j).Value.UnPack() : null); }
                _o.newFaceDecalsHasValue = NewFaceDecalsHasValue;
                return _o;
            }

            public static Offset<FbWorldCommandSetPlayerCustomization> Pack(FlatBufferBuilder builder, WorldCommandSetPlayerCustomization _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandSetPlayerCustomization>);
                var _hairGuid = _o.hairGuid == null ? default(StringOffset) : builder.CreateString(_o.hairGuid);
                var _hairTints = default(VectorOffset);
                if (_o.hairTints != null)
                {
                    // Struct vectors are built inline: start with the count, pack each element
                    // from last to first because the builder grows backwards, then close the
                    // vector before anything else is created.
                    StartHairTintsVector(builder, _o.hairTints.Count);
                    for (var _j = _o.hairTints.Count - 1; _j >= 0; --_j)
                    {
                        FixColor3.FbFixColor3.Pack(builder, _o.hairTints[_j], context);
                    }
                    _hairTints = builder.EndVector();
                }
                var _newFaceDecals = default(VectorOffset);
                if (_o.newFaceDecals != null)
                {
                    // Each decal table must be complete before its vector starts, so the tables
                    // are packed into an offset array first and then passed to
                    // CreateNewFaceDecalsVector.
                    var __newFaceDecals = new Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[_o.newFaceDecals.Count];
                    for (var _j = 0; _j < __newFaceDecals.Length; ++_j) { __newFaceDecals[_j] = CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement.Pack(builder, _o.newFaceDecals[_j], context); }
                    _newFaceDecals = CreateNewFaceDecalsVector(builder, context, __newFaceDecals);
                }
                return CreateFbWorldCommandSetPlayerCustomization(
                    builder, context,
                    _o.playerUnitHandle,
                    _o.skinTone,
                    _o.skinToneHasValue,
                    _hairGuid,
                    _o.hairGuidHasValue,
                    _hairTints,
                    _o.hairTintsHasValue,
                    _newFaceDecals,
                    _o.newFaceDecalsHasValue);
            }
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetPlayerCustomization;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerUnitHandle;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return false;
        }

        /// <summary>
        /// Accepts every client-sent command; hair and decal ids are instead looked up in Resolve,
        /// where unknown hair ids are logged and skipped and unknown decal ids trigger the default
        /// decals.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Fetched once and shared by the skin-tone, hair-tint and decal setters.
            var inventoryDB = worldState.GetInventoryDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            if (skinToneHasValue)
            {
                CharacterAppearanceHelper.SetCharacterBodyTint(playerUnitHandle, skinTone, inventoryDB, worldStateChanges);
            }

            if (hairGuidHasValue)
            {
                // A set flag with a null or empty guid removes the hairstyle instead of equipping
                // one.
                if (!string.IsNullOrEmpty(hairGuid))
                {
                    EquipmentData equipmentData;
                    if (assetLibrary.TryGetData<EquipmentData>(hairGuid, out equipmentData, true))
                    {
                        // Hairstyles are Hair-type equipment; any other category is logged and
                        // ignored.
                        if(equipmentData.EquipmentType == EquipmentType.Hair)
                        {
                            InventoryDBHelper.ReplaceHairstyle(playerUnitHandle, equipmentData, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        else
                        {
                            Log.Warning(LogGroups.Gameplay, $"Equipment with specified GUID: {hairGuid} was not a helmet when setting hair for player: {playerUnitHandle}");
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Gameplay, $"Unable to find equipment data that matches specified GUID: {hairGuid} when setting hair for player: {playerUnitHandle}");
                    }
                }
                else
                {
                    InventoryDBHelper.ClearHairstyle(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            if (hairTintsHasValue)
            {
                // Applied on its own flag, after any hairstyle replacement or clearing above.
                CharacterAppearanceHelper.SetCharacterHairTints(playerUnitHandle, hairTints, inventoryDB, worldStateChanges);
            }

            if (newFaceDecalsHasValue)
            {
                // Placements are rebuilt into a new list rather than edited in place; capacity
                // matches the incoming count.
                var newFaceDecalsRaw = new List<CharacterFaceDecalPlacement>(newFaceDecals.Count);
                bool isValid = true;
                foreach (var rawPlacement in newFaceDecals)
                {
                    CharacterFaceDecalData montageData;
                    
                    // Each placement's DataId must name a CharacterFaceDecalData asset, whose
                    // DecalType goes to the clean-up step.
                    if(assetLibrary.TryGetData<CharacterFaceDecalData>(rawPlacement.DataId, out montageData, true))
                    {
                        newFaceDecalsRaw.Add(CleanUpDecalPlacementParams(rawPlacement, montageData.DecalType, globalGameData));
                    }
                    else
                    {
                        Log.Warning(LogGroups.AssetLoading, $"Could not find character face decal with GUID '{rawPlacement.DataId}' for player: {playerUnitHandle}. Reverting to default decals");
                        // The loop continues after a failure, so every unknown id gets its own
                        // warning before the fallback.
                        isValid = false;
                    }
                }

                if(isValid == false) // if decals selected have changed, revert back to default
                {
                    // One unknown id discards every incoming placement, valid ones included; e.g.
                    // three decals with one unknown id produce the default set, not two decals.
                    newFaceDecalsRaw.Clear();
                    foreach (CharacterFaceDecalData montageData in globalGameData.GetDefaultCharacterFaceDecals())
                    {
                        // Default decals pass through the same scale clamp as client placements.
                        var rawPlacement = CharacterFaceDecalPlacement.FromCharacterFaceDecalData(montageData);
                        newFaceDecalsRaw.Add(CleanUpDecalPlacementParams(rawPlacement, montageData.DecalType, globalGameData));
                    }
                }

                // Runs whenever the decal flag is set; an empty incoming list has no lookups to
                // fail, so an empty list is applied.
                CharacterAppearanceHelper.SetCharacterFaceDecals(playerUnitHandle, newFaceDecalsRaw, inventoryDB, worldStateChanges);
            }

            // Appended whether or not any flag was set, so even a command that changes nothing
            // records a customization change for the unit.
            worldStateChanges.Add(new WorldStateChangeCharacterCustomizationSet(playerUnitHandle), false);
        }

        /// <summary>
        /// Only the scale is changed, clamped between the global minimum and maximum; e.g. with a
        /// range of 0.5 to 1.5, a scale of 2 becomes 1.5 and 0.2 becomes 0.5. Every other placement
        /// field is copied unchanged.
        /// </summary>
        private static CharacterFaceDecalPlacement CleanUpDecalPlacementParams(CharacterFaceDecalPlacement rawPlacement, CharacterFaceDecalType decalType, GlobalGameData globalGameData)
        {
            var minScale = globalGameData.GetMinCharacterFaceDecalScale();
            var maxScale = globalGameData.GetMaxCharacterFaceDecalScale();
            var adjustedScale = FixedPointy.FixMath.Clamp(rawPlacement.NormalizedScale, minScale, maxScale);

            return new CharacterFaceDecalPlacement(
                        rawPlacement.DataId,
                        rawPlacement.NormalizedPosition,
                        rawPlacement.RotationInDegrees,
                        adjustedScale,
                        rawPlacement.DecalTint,
                        rawPlacement.IsMirrored,
                        rawPlacement.SortIndex);
        }
    }
}
