/*
 * Packs everything a hover tooltip needs into one pooled event: the owning entity, where the
 * tooltip goes, and one kind of payload. Each static creator pulls an instance from the pool,
 * wipes it with Clear, sets HoverItemType to a value unique to that creator, and stores its
 * payload. The fluent methods then adjust helper flags on that same instance, so they belong after
 * Create, since Clear would undo them. A consumer switches on HoverItemType and calls the matching
 * TryGet accessor, which reports false when that payload was never set.
 */
using System.Collections.Generic;
using static LansaLix.LocalizationSystem.State;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// One instance serves every hover kind. Only the fields written by the creator that built it
    /// are meaningful; the rest hold their Clear defaults.
    /// </summary>
    public sealed class EventHoverUI : Event<EventHoverUI>
    {
        /// <summary>
        /// Every creator sets this from its first argument, so it is InvalidEntity only when the
        /// caller passed that.
        /// </summary>
        public EntityHandle OwnerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Set only by the status effect creator and CreateForTotemAura; stays InvalidEntity for
        /// every other hover kind.
        /// </summary>
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Each of the sixteen creators sets a different value here, and Clear resets it to None,
        /// so it alone tells the consumer which getter holds data.
        /// </summary>
        public HoverItemType HoverItemType { get; private set; }
        /// <summary>
        /// Value and HoverItemValueType are set only by the long-value creator, together with
        /// HoverItemType.ValueType; for every other kind they stay None and 0.
        /// </summary>
        public HoverItemValueType HoverItemValueType { get; private set; }
        public long Value { get; private set; }
        /// <summary>
        /// AbilityState hovers carry only this handle and no ability object, so abilityData stays
        /// null and TryGetAbilityData reports false for them.
        /// </summary>
        public WorldHandle.Handle<WorldHandle.AbilityInUse> AbilityHandle { get; private set; } = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
        /// <summary>
        /// Set only by the status effect creator, next to statusEffectData. TryGetStatusEffectData
        /// ignores it, so a valid handle with null data still reports false.
        /// </summary>
        public WorldHandle.Handle<WorldHandle.StatusEffect> StatusEffectHandle { get; private set; } = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
        /// <summary>
        /// These two positions and Anchor are the only properties with public setters, so they can
        /// be changed after creation. Every creator takes all three, and Clear returns them to zero
        /// and RightCenter.
        /// </summary>
        public Vector3 TooltipPositionDefault { get; set; } = Vector3.zero;
        public Vector3 TooltipPositionFlipped { get; set; } = Vector3.zero;
        public TooltipAnchor Anchor { get; set; } = TooltipAnchor.RightCenter;
        /// <summary>
        /// Starts true and is turned off only by DisableRightClickHelper; the two flags below start
        /// false and are turned on only by their fluent methods.
        /// </summary>
        public bool AllowRightClickHelper { get; private set; } = true;
        public bool AllowQuestRewardHelper { get; private set; } = false;
        public bool ForceFancyFrame { get; private set; } = false;
        /// <summary>
        /// Written only by AppendManualHelper, which stores the strings as given, null included;
        /// Clear sets both back to empty.
        /// </summary>
        public string ManualHelperTitle { get; private set; } = string.Empty;
        public string ManualHelperDescription { get; private set; } = string.Empty;

        /// <summary>
        /// The lists are stored as references, not copied, so later changes the caller makes to
        /// them show through in this event.
        /// </summary>
        IReadOnlyList<HelperData> helperDatas;
        IReadOnlyList<StatData> statDatas;

        /// <summary>
        /// The item creator stores the item and its entity handle together, but TryGetStatelessItem
        /// bases its result on itemData alone.
        /// </summary>
        IItemable itemData;
        EntityHandle itemHandle = EntityHandle.InvalidEntity;
        AbilityData abilityData;
        StatusEffectData statusEffectData;
        TotemAuraData totemAuraData;
        CosmeticData cosmeticData;
        StatData statData;
        VillainData villainData;
        DifficultyTierData difficultyTierData;
        ChallengeRunData challengeRunData;
        StageMutatorData stageMutatorData;
        SeaBreachEventChoice seaBreachEventChoice;
        CharacterClassData characterClassData;
        TrinketData trinketData;
        VestigeSetState vestigeSetState;
        /// <summary>
        /// Read as the second out value of TryGetTrinketData; only the trinket creator sets it.
        /// </summary>
        bool showTrinketHeader;

        /// <summary>
        /// Raw text for GenericText hovers, stored unlocalized; it is passed through Localize only
        /// when TryGetGenericText runs.
        /// </summary>
        string genericTitle = string.Empty;
        string genericDescription = string.Empty;
        /// <summary>
        /// Optional icon for GenericText hovers; every other kind leaves it null.
        /// </summary>
        Sprite manualSprite;

        public override bool Loggable => false;
        /// <summary>
        /// Set only by the optional argument of the AbilityData creator; false for all other kinds.
        /// </summary>
        public bool UseAbilityBaseData { get; private set; } = false;
        /// <summary>
        /// Set by the AbilityState creator and, optionally, by the status effect creator; false for
        /// every other kind.
        /// </summary>
        public bool ShowXHide{ get; private set; } = false;

        /// <summary>
        /// Succeeds only when both lists are non-null, and an empty list still counts. Both outs
        /// are written even on failure, so one may be non-null while the result is false.
        /// </summary>
        public bool TryGetHelperAndStatDatas(out IReadOnlyList<HelperData> outHelperDatas, out IReadOnlyList<StatData> outStatDatas)
        {
            outHelperDatas = helperDatas;
            outStatDatas = statDatas;
            return outHelperDatas != null && outStatDatas != null;
        }

        /// <summary>
        /// The result depends only on itemData. outItemHandle is handed out as stored and can be
        /// InvalidEntity even when the item is present, if the caller passed that.
        /// </summary>
        public bool TryGetStatelessItem(out IItemable outStatelessItem, out EntityHandle outItemHandle)
        {
            outStatelessItem = itemData;
            outItemHandle = itemHandle;
            return outStatelessItem != null;
        }

        /// <summary>
        /// Like the single-payload getters below, this copies the field into the out value and
        /// reports whether it is non-null; after Clear each of them returns false.
        /// </summary>
        public bool TryGetAbilityData(out AbilityData outAbilityData)
        {
            outAbilityData = abilityData;
            return outAbilityData != null;
        }

        public bool TryGetStatusEffectData(out StatusEffectData outStatusEffectData)
        {
            outStatusEffectData = statusEffectData;
            return outStatusEffectData != null;
        }

        public bool TryGetTotemAuraData(out TotemAuraData outTotemAuraData)
        {
            outTotemAuraData = totemAuraData;
            return outTotemAuraData != null;
        }

        public bool TryGetCosmeticData(out CosmeticData outCosmeticData)
        {
            outCosmeticData = cosmeticData;
            
            return (outCosmeticData != null);
        }

        public bool TryGetStatData(out StatData outStatData) {
            outStatData = statData;
            return outStatData != null;
        }

        public bool TryGetVillainData(out VillainData outVillainData) {
            outVillainData = villainData;
            return outVillainData != null;
        }

        public bool TryGetDifficultyTierData(out DifficultyTierData outDifficultyTierData)
        {
            outDifficultyTierData = difficultyTierData;
            return outDifficultyTierData != null;
        }

        public bool TryGetChallengeRunData(out ChallengeRunData outChallengeRunData)
        {
            outChallengeRunData = challengeRunData;
            return outChallengeRunData != null;
        }

        public bool TryGetStageMutatorData(out StageMutatorData outStageMutatorData)
        {
            outStageMutatorData = stageMutatorData;
            return outStageMutatorData != null;
        }

        /// <summary>
        /// localizationRo must not be null. Both strings are localized on every call, with no
        /// caching. The result is true only when both localized strings are non-empty, so a missing
        /// description gives false even though title is filled.
        /// </summary>
        public bool TryGetGenericText(IReadonly localizationRo, out string title, out string description)
        {
            title = localizationRo.Localize(genericTitle);
            description = localizationRo.Localize(genericDescription);
            return !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(description);
        }

        /// <summary>
        /// There is no Try form here, so callers handle null, which they get after Clear or from
        /// any creator other than the GenericText one.
        /// </summary>
        public Sprite GetManualSpriteNullable()
        {
            return manualSprite;
        }

        /// <summary>
        /// Tests the field rather than the out value. The two are equal at that point, so the
        /// result matches the other getters.
        /// </summary>
        public bool TryGetSeaBreachEventChoice(out SeaBreachEventChoice outSeaBreachEventChoice)
        {
            outSeaBreachEventChoice = seaBreachEventChoice;
            return seaBreachEventChoice != null;
        }

        public bool TryGetCharacterClasssData(out CharacterClassData outCharacterClassData)
        {
            outCharacterClassData = characterClassData;
            return outCharacterClassData != null;
        }

        /// <summary>
        /// outShowTrinketHover is written even when no trinket is set; in that case it holds false
        /// from Clear.
        /// </summary>
        public bool TryGetTrinketData(out TrinketData outTrinketData, out bool outShowTrinketHover)
        {
            outTrinketData = trinketData;
            outShowTrinketHover = showTrinketHeader;
            return outTrinketData != null;
        }

        public bool TryGetVestigeSetState(out VestigeSetState outVestigeSetState)
        {
            outVestigeSetState = vestigeSetState;
            return outVestigeSetState != null;
        }

        /// <summary>
        /// Pooled instances keep their previous values, so every creator calls this before filling
        /// fields. Clear resets every payload, so no Try getter returns data from an earlier hover.
        /// </summary>
        void Clear()
        {
            OwnerEntityHandle = EntityHandle.InvalidEntity;
            SourceEntityHandle = EntityHandle.InvalidEntity;
            HoverItemType = HoverItemType.None;
            AbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
            StatusEffectHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            HoverItemValueType = HoverItemValueType.None;
            Value = 0;
            TooltipPositionDefault = Vector3.zero;
            TooltipPositionFlipped = Vector3.zero;
            Anchor = TooltipAnchor.RightCenter;
            // Each flag is restored to its initializer value, true here, so a reused pooled
            // instance starts out like a new one.
            AllowRightClickHelper = true;
            AllowQuestRewardHelper = false;
            ForceFancyFrame = false;
            ManualHelperTitle = ManualHelperDescription = string.Empty;
            ShowXHide = false;

            helperDatas = null;
            statDatas = null;

            itemData = null;
            // itemHandle is not a reference but is still reset, because TryGetStatelessItem hands
            // it out.
            itemHandle = EntityHandle.InvalidEntity;
            abilityData = null;
            statusEffectData = null;
            totemAuraData = null;
            cosmeticData = null;
            statData = null;
            villainData = null;
            difficultyTierData = null;
            challengeRunData = null;
            stageMutatorData = null;
            seaBreachEventChoice = null;
            characterClassData = null;
            trinketData = null;
            vestigeSetState = null;
            showTrinketHeader = false;

            genericTitle = string.Empty;
            genericDescription = string.Empty;
            manualSprite = null;

            UseAbilityBaseData = false;
        }

        #region Fluent Api
        /// <summary>
        /// Each fluent method changes one value and returns the same instance, so calls chain as
        /// Create(...).DisableRightClickHelper().EnableFancyFrame(). They go after Create, because
        /// the Clear inside every creator resets these values.
        /// </summary>
        public EventHoverUI DisableRightClickHelper()
        {
            AllowRightClickHelper = false;
            return this;
        }

        public EventHoverUI EnableQuestRewardHelper()
        {
            AllowQuestRewardHelper = true;
            return this;
        }

        public EventHoverUI EnableFancyFrame()
        {
            ForceFancyFrame = true;
            return this;
        }

        /// <summary>
        /// Overwrites any earlier manual helper, so calling it twice keeps only the second pair.
        /// </summary>
        public EventHoverUI AppendManualHelper(string manualHelperTitle, string manualHelperDescription)
        {
            ManualHelperTitle = manualHelperTitle;
            ManualHelperDescription = manualHelperDescription;
            return this;
        }
        #endregion

        #region Static Creators
        /// <summary>
        /// Item hover: fills itemData and itemHandle; SourceEntityHandle and the other payloads
        /// keep their Clear defaults.
        /// </summary>
        public static EventHoverUI Create(EntityHandle ownerEntHandle, IItemable itemable, EntityHandle itemHandle, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // Every creator keeps this order: take from the pool, Clear, then write. Any value
            // written before Clear would be wiped.
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.ItemData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.itemData = itemable;
            evt.itemHandle = itemHandle;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle, 
            bool showXHide,
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor)
        {
            // This is the only creator that checks its input; the others accept null payloads and
            // invalid handles unchecked.
            Log.Assert(LogGroups.Gameplay, abilityHandle.IsValid, "Expected abilityHandle to be valid");

            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.AbilityState;
            evt.AbilityHandle = abilityHandle;
            evt.ShowXHide = showXHide;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            return evt;
        }

        public static EventHoverUI Create(EntityHandle ownerEntHandle, CharacterClassData characterClassData, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.CharacterClassData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.characterClassData = characterClassData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle,
            TrinketData trinketData, 
            bool showTrinketHeader, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.TrinketData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.trinketData = trinketData;
            // Stored apart from the trinket and returned as the second out value of
            // TryGetTrinketData.
            evt.showTrinketHeader = showTrinketHeader;
            return evt;
        }

        /// <summary>
        /// The only creator that sets a payload object, a world handle and a source entity
        /// together; showXHide is optional and defaults to false.
        /// </summary>
        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            EntityHandle sourceEntHandle, 
            StatusEffectData setStatusEffectData, 
            WorldHandle.Handle<WorldHandle.StatusEffect> setStatusEffectHandle, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor, 
            bool showXHide = false) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.SourceEntityHandle = sourceEntHandle;
            evt.HoverItemType = HoverItemType.StatusEffectState;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.ShowXHide = showXHide;
            evt.statusEffectData = setStatusEffectData;
            evt.StatusEffectHandle = setStatusEffectHandle;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            AbilityData setAbilityData, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor, 
            bool useAbilityBaseData = false) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.AbilityData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.abilityData = setAbilityData;
            // useAbilityBaseData defaults to false, the same value Clear leaves, so leaving it out
            // changes nothing.
            evt.UseAbilityBaseData = useAbilityBaseData;
            return evt;
        }

        /// <summary>
        /// Sets a source entity like the status effect creator, but stores no world handle and
        /// never sets ShowXHide.
        /// </summary>
        public static EventHoverUI CreateForTotemAura(
            EntityHandle ownerEntHandle,
            EntityHandle sourceEntHandle,
            TotemAuraData setTotemAuraData,
            Vector3 defaultPos,
            Vector3 flippedPos,
            TooltipAnchor anchor)
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.SourceEntityHandle = sourceEntHandle;
            evt.HoverItemType = HoverItemType.TotemAuraState;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.totemAuraData = setTotemAuraData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            CosmeticData setCosmeticData, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.CosmeticData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.cosmeticData = setCosmeticData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            StatData setStatData, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.StatData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.statData = setStatData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            string setTitle, 
            string setDescription, 
            Sprite manualSprite, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.GenericText;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            // Title and description are stored raw; they are localized later, in
            // TryGetGenericText.
            evt.genericTitle = setTitle;
            evt.genericDescription = setDescription;
            evt.manualSprite = manualSprite;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            IReadOnlyList<HelperData> helperDatas, 
            IReadOnlyList<StatData> statDatas, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.HelperDatas;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            // Either list may be null here, and TryGetHelperAndStatDatas then reports false for
            // the pair.
            evt.helperDatas = helperDatas;
            evt.statDatas = statDatas;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            long value, 
            HoverItemValueType valueType, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.ValueType;
            // For example, passing a value of 250 gives HoverItemType.ValueType, Value 250 and the
            // given value type, and every payload getter returns false.
            evt.Value = value;
            evt.HoverItemValueType = valueType;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            VillainData setVillainData, 
            DifficultyTierData setDifficultyTierData, 
            ChallengeRunData setChallengeRunData, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.VillainAndDifficultyTierData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            // Three payloads share one hover, and each has its own getter. A null difficulty tier
            // or challenge run makes only that getter fail, while TryGetVillainData can still
            // succeed.
            evt.villainData = setVillainData;
            evt.difficultyTierData = setDifficultyTierData;
            evt.challengeRunData = setChallengeRunData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            StageMutatorData stageMutatorData, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.StageMutatorData;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.stageMutatorData = stageMutatorData;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            SeaBreachEventChoice seaBreachEventChoice, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.SeaBreachEventChoice;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.seaBreachEventChoice = seaBreachEventChoice;
            return evt;
        }

        public static EventHoverUI Create(
            EntityHandle ownerEntHandle, 
            VestigeSetState vestigeSetState, 
            Vector3 defaultPos, 
            Vector3 flippedPos, 
            TooltipAnchor anchor) 
        {
            var evt = Event.GetFromPool<EventHoverUI>();
            evt.Clear();
            evt.OwnerEntityHandle = ownerEntHandle;
            evt.HoverItemType = HoverItemType.VestigeSetState;
            evt.TooltipPositionDefault = defaultPos;
            evt.TooltipPositionFlipped = flippedPos;
            evt.Anchor = anchor;
            evt.vestigeSetState = vestigeSetState;
            return evt;
        }

        #endregion
    }
}
