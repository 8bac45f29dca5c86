/*
 * Shows one party member's loadout in a HUD row (name, difficulty emblem, class, trinket and
 * passive icons, ability slots, paperdoll item slots and vestige set icons) and forwards hover,
 * navigation and detail requests from those widgets through public delegates tagged with the
 * member's entity handle. Initialize wires the child widgets and sprite helpers once. After that,
 * Set(EntityHandle, ...) reads the world state databases and fills the row, while Set(string)
 * shows only a name. Update runs every frame to feed the icon helpers and to pick the input prompt
 * state. ApplyScreenInput reads that state to decide whether a SelectHUD or BGeneric press moves
 * focus between the main buttons and the vestige row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class PartyDetailEntryUI : MonoBehaviour
    {
        public const int RowLength = 17;
        public const int NumVestiges = 6;
        
        /// <summary>
        /// Looks up a difficulty tier guid to get the emblem sprite and whether the tier counts as
        /// unranked or legendary. Set uses the result to choose the rank icon and its vertical
        /// offset.
        /// </summary>
        [SerializeField] private DifficultyTierVisualData difficultyTierVisualData;
        /// <summary>
        /// Sorts vestige set states and counts their completed tiers. Set relies on both to decide
        /// which sets reach the icons.
        /// </summary>
        [SerializeField] private VestigeSetVisualData vestigeSetVisualData;
        [SerializeField] private Image rankIcon;
        [SerializeField] private RectTransform rankIconRt;
        /// <summary>
        /// Vertical anchored offset for the rank emblem when the tier entry is neither unranked nor
        /// legendary. Unranked and legendary tiers use rankedEmblemDefaultOffset below.
        /// </summary>
        [Range(-50f, 50f)]
        [SerializeField] private float rankedEmblemNonUnrankedNonLegendaryOffset;
        [Range(-50f, 50f)]
        [SerializeField] private float rankedEmblemDefaultOffset = -1f;
        [SerializeField] private TextMeshProUGUI playerName;
        [SerializeField] private GameUIButton classUi;
        [SerializeField] private Image classIcon;
        [SerializeField] private GameUIButton passiveUi;
        [SerializeField] private Image passiveIcon;
        [SerializeField] private GameUIButton trinketUi;
        [SerializeField] private Image trinketIcon;
        /// <summary>
        /// Shows the Inspect or Return prompt. Update recomputes its state every frame.
        /// </summary>
        [SerializeField] private InputIconContainerUI inputIconContainerUI;

        [SerializeField] private List<AbilityUI> abilityUIs = new List<AbilityUI>();
        [SerializeField] private List<InventoryItemUI> inventoryItemUIs = new List<InventoryItemUI>();
        [SerializeField] private List<VestigeIconUI> vestigeIconUIs = new List<VestigeIconUI>();

        /// <summary>
        /// OnAbilityUnhovered and OnItemUnhovered are copied into the child widgets as delegate
        /// values when Initialize runs, so their handlers must be assigned before that call. The
        /// other delegates are read at the moment the event fires.
        /// </summary>
        public Action<AbilityUI, EntityHandle> OnAbilityDetailsRequested;
        public Action<AbilityUI, EntityHandle> OnAbilityHovered;
        public Action OnAbilityUnhovered;
        public Action<InventoryItemUI, EntityHandle> OnItemDetailsRequested;
        public Action<InventoryItemUI, EntityHandle> OnItemHovered;
        public Action OnItemUnhovered;
        public Action<VestigeSetState, EntityHandle, Transform> OnVestigeSetHovered;
        public Action OnVestigeSetUnhovered;
        public Action<CharacterClassData, EntityHandle, Transform> OnClassHovered;
        public Action OnClassUnhovered;
        public Action<TrinketData, EntityHandle, Transform> OnTrinketHovered;
        public Action OnTrinketUnhovered;
        public Action<StatusEffectData, WorldHandle.Handle<WorldHandle.StatusEffect>, EntityHandle, Transform> OnPassiveHovered;
        public Action OnPassiveUnhovered;

        /// <summary>
        /// Set fills these for the current character. ApplyScreenInput treats null data, or an
        /// invalid passive handle, as nothing to hover and lets the input fall through.
        /// </summary>
        public CharacterClassData CharacterClassData { get; private set; }
        public TrinketData TrinketData { get; private set; }
        public StatusEffectData ClassPassiveData { get; private set; }
        public WorldHandle.Handle<WorldHandle.StatusEffect> ClassPassiveHandle { get; private set; } = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;

        /// <summary>
        /// There is one helper per icon, so the class, trinket and passive loads run separately.
        /// Each helper is initialized in Initialize, started in Set and handed its icon in Update
        /// every frame.
        /// </summary>
        private readonly AddressableSpriteHelper addressableSpriteHelperClass = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper addressableSpriteHelperTrinket = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper addressableSpriteHelperPassive = new AddressableSpriteHelper();
        
        /// <summary>
        /// Every forwarding lambda reads this field when it fires, so one wiring serves every later
        /// Set. While the handle is invalid, ApplyScreenInput ignores all input.
        /// </summary>
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Holds the global set bonus definitions. It is filled on the first Set that finds it
        /// empty and reused afterwards.
        /// </summary>
        private readonly List<VestigeSetData> setBonusDatas = new List<VestigeSetData>();
        /// <summary>
        /// Initialize builds this in grid order: abilities, the two world item slots, passive,
        /// class, trinket, then the accessory slots.
        /// </summary>
        private readonly List<GameUIButton> navButtons = new List<GameUIButton>();

        /// <summary>
        /// Holds the prompt state chosen by the most recent Update. ApplyScreenInput acts on this
        /// stored value rather than recomputing it.
        /// </summary>
        private InputIconContainerUI.State inputIconContainerState = InputIconContainerUI.State.NONE;
        
        private void Update()
        {
            // Set only starts the loads; each helper is handed its icon here every frame.
            addressableSpriteHelperClass.Update(classIcon);
            addressableSpriteHelperTrinket.Update(trinketIcon);
            addressableSpriteHelperPassive.Update(passiveIcon);
            
            // A selected main button gives Inspect. Failing that, a selected vestige icon gives
            // Return. Otherwise the state is NONE. Null entries in navButtons are skipped.
            inputIconContainerState = InputIconContainerUI.State.NONE;
            foreach (GameUIButton button in navButtons)
            {
                if (button != null
                    && NavigationHelper.IsCurrentlySelectedInNavigation(button.GetSelectable()))
                {
                    inputIconContainerState = InputIconContainerUI.State.Inspect;
                    break;
                }
            }
            
            if (inputIconContainerState == InputIconContainerUI.State.NONE)
            {
                foreach (VestigeIconUI vestigeIconUI in vestigeIconUIs)
                {
                    if (NavigationHelper.IsCurrentlySelectedInNavigation(vestigeIconUI.Button.GetSelectable()))
                    {
                        inputIconContainerState = InputIconContainerUI.State.Return;
                        break;
                    }
                }
            }

            // Inspect moves focus to the first vestige icon, so it is only offered when at least
            // one vestige icon holds a set. When every icon is empty the prompt is hidden.
            if (inputIconContainerState == InputIconContainerUI.State.Inspect)
            {
                bool anyNonEmptyVestige = false;
                foreach (VestigeIconUI vestigeIconUI in vestigeIconUIs)
                {
                    if (vestigeIconUI.VestigeSetState != null)
                    {
                        anyNonEmptyVestige = true;
                        break;
                    }
                }

                if (!anyNonEmptyVestige)
                {
                    inputIconContainerState = InputIconContainerUI.State.NONE;
                }
            }
            
            inputIconContainerUI.SetState(inputIconContainerState);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb)
        {
            addressableSpriteHelperClass.Initialize(setClientAssetDb, setEventDb);
            addressableSpriteHelperTrinket.Initialize(setClientAssetDb, setEventDb);
            addressableSpriteHelperPassive.Initialize(setClientAssetDb, setEventDb);
            
            // Navigation enter is reported as a hover, so gamepad focus and pointer hover raise
            // the same OnAbilityHovered event.
            for (int i = 0; i < abilityUIs.Count; ++i)
            {
                AbilityUI ui = abilityUIs[i];
                ui.OnSelfDetailsRequested = (AbilityUI ui) =>
                {
                    OnAbilityDetailsRequested?.Invoke(ui, ownerEntHandle);
                };
                ui.OnSelfHovered = (AbilityUI ui) =>
                {
                    OnAbilityHovered?.Invoke(ui, ownerEntHandle);
                };
                ui.OnSelfNavEnter = (AbilityUI ui) =>
                {
                    OnAbilityHovered?.Invoke(ui, ownerEntHandle);
                };
                ui.OnSelfUnhovered = OnAbilityUnhovered;
                ui.OnSelfNavExit = OnAbilityUnhovered;
                
                ui.Initialize(setClientAssetDb, setEventDb);
            }

            for (int i = 0; i < inventoryItemUIs.Count; ++i)
            {
                InventoryItemUI ui = inventoryItemUIs[i];
                ui.OnSelfDetailsRequested = (InventoryItemUI ui) =>
                {
                    OnItemDetailsRequested?.Invoke(ui, ownerEntHandle);
                };
                ui.OnSelfHovered = (InventoryItemUI ui) =>
                {
                    OnItemHovered?.Invoke(ui, ownerEntHandle);
                };
                // Gamepad focus also toggles the item's highlight, which pointer hover does not.
                // The nav exit lambda below clears it again.
                ui.OnSelfNavEnter = (InventoryItemUI ui) =>
                {
                    OnItemHovered?.Invoke(ui, ownerEntHandle);
                    ui.SetGamepadHighlighted(true);
                };
                ui.OnSelfUnhovered = OnItemUnhovered;
                ui.OnSelfNavExit = () =>
                {
                    OnItemUnhovered?.Invoke();
                    ui.SetGamepadHighlighted(false);
                };
                
                // Each slot is bound to a paperdoll location by its list position, and
                // GetInventoryItemIndex is the exact inverse. For example, index 3 binds to
                // Accessory2 and Accessory2 maps back to 3. Slots past index 8 get NONE.
                PaperdollLocationType paperdollLocationType = i switch
                {
                    0 => PaperdollLocationType.WorldItem1,
                    1 => PaperdollLocationType.WorldItem2,
                    2 => PaperdollLocationType.Accessory1,
                    3 => PaperdollLocationType.Accessory2,
                    4 => PaperdollLocationType.Accessory3,
                    5 => PaperdollLocationType.Accessory4,
                    6 => PaperdollLocationType.Accessory5,
                    7 => PaperdollLocationType.Accessory6,
                    8 => PaperdollLocationType.Accessory7,
                    _ => PaperdollLocationType.NONE
                };

                ui.Initialize(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(paperdollLocationType)), 
                    setClientAssetDb, setEventDb, 
                    setHoldToPressButtonDuration: 1f, setHoldToPressMinimumButtonDuration: 0.2f);
            }

            // Vestige hover events carry the icon's own transform along with the set state and the
            // owner handle.
            foreach (VestigeIconUI ui in vestigeIconUIs)
            {
                ui.OnHovered = (VestigeSetState state) =>
                {
                    OnVestigeSetHovered?.Invoke(state, ownerEntHandle, ui.transform);
                };
                // The flag passed on unhover is ignored, so every unhover is forwarded.
                ui.OnUnhovered = (bool _) =>
                {
                    OnVestigeSetUnhovered?.Invoke();
                };
                
                ui.Initialize(setClientAssetDb, setEventDb);
            }
            
            // Clear runs after the children are initialized, so its reset calls act on widgets
            // that are already set up and the row starts empty.
            Clear();
            
            // The list is cleared first, so calling Initialize again does not add duplicates.
            // Take(2) and Skip(2) place the passive, class and trinket buttons between the world
            // item slots and the accessories.
            navButtons.Clear();
            navButtons.AddRange(abilityUIs.Select(ui => ui.GetGameUIButton()));
            navButtons.AddRange(inventoryItemUIs.Take(2).Select(ui => ui.GetGameUIButton()));
            navButtons.Add(passiveUi);
            navButtons.Add(classUi);
            navButtons.Add(trinketUi);
            navButtons.AddRange(inventoryItemUIs.Skip(2).Select(ui => ui.GetGameUIButton()));
        }

        /// <summary>
        /// Adds this row's main buttons to the caller's grid list in navButtons order. The vestige
        /// buttons are not added there. They are only linked to each other horizontally and are
        /// reached through the Inspect shortcut.
        /// </summary>
        public void AppendButtonsToListForGridNavigation(ref List<GameUIButton> buttons)
        {
            buttons.AddRange(navButtons);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, 
                vestigeIconUIs.Select(ui => ui.Button).ToList());
        }

        /// <summary>
        /// ApplyScreenInput also uses this button as the focus target of the Return shortcut.
        /// </summary>
        public GameUIButton GetClassButton()
        {
            return classUi;
        }
        
        /// <summary>
        /// Resets the name, the cached class, trinket and passive data, the three icons and every
        /// child widget. ownerEntHandle and the rank emblem are left as they are.
        /// </summary>
        private void Clear()
        {
            playerName.SetText(string.Empty);
            CharacterClassData = null;
            TrinketData = null;
            ClassPassiveData = null;
            ClassPassiveHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            classIcon.gameObject.SetActive(false);
            passiveIcon.gameObject.SetActive(false);
            trinketIcon.gameObject.SetActive(false);
            
            for (int i = 0; i < abilityUIs.Count; ++i)
            {
                abilityUIs[i].SetEmptyAbility(i);
            }
            
            foreach (InventoryItemUI itemUi in inventoryItemUIs)
            {
                itemUi.ResetItem();
            }
            
            foreach (VestigeIconUI vestigeIcon in vestigeIconUIs)
            {
                vestigeIcon.SetEmpty();
            }
        }

        /// <summary>
        /// Clears first, then fills each section from the read-only databases. A section whose data
        /// is missing mostly stays in its cleared state.
        /// </summary>
        public void Set(
            EntityHandle characterHandle, 
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> clientUnitStatusEffectStates,
            LocalizationSystem.State.IReadonly localizationRo,
            AssetLibrary assetLibrary)
        {
            // Stored before the fill, because IsVestigeMastered and the vestige icons below read
            // this field.
            ownerEntHandle = characterHandle;
            
            AbilityDB.IReadonly abilityDb = worldStateRo.GetAbilityDBRo();
            CharacterClassDB.IReadonly classDb = worldStateRo.GetCharacterClassDBRo();
            InventoryDB.IReadonly inventoryDb = worldStateRo.GetInventoryDBRo();
            StatusEffectDB.IReadonly statusEffectDb = worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldStateRo.GetUnitCombatDBRo();

            Clear();
            
            string characterNameLocalized = unitCombatDb.GetDisplayName(characterHandle);
            // Trimmed so that leading or trailing whitespace in the display name does not reach
            // the label.
            playerName.SetText(characterNameLocalized.Trim());

            // Only the class icon is made fully transparent before its new load starts.
            classIcon.color = Color.clear;
            if (CharacterClassDBHelper.TryGetCharacterClassData(characterHandle, classDb, assetLibrary, out CharacterClassData characterClassData))
            {
                CharacterClassData = characterClassData;
                classIcon.gameObject.SetActive(true);
                addressableSpriteHelperClass.StartSpriteLoad(characterHandle, CharacterClassData.AssetAddressIcon64);
            }

            using GenericPoolList<TrinketData> scratchTrinkets = GenericPools.GetList(out List<TrinketData> trinketDatas);
            // Only the first trinket returned is shown. If the call succeeds with an empty list,
            // the icon stays hidden.
            if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(characterHandle, trinketDatas, worldStateRo, assetLibrary))
            {
                TrinketData trinketData = trinketDatas.FirstOrDefault();
                if (trinketData != null)
                {
                    TrinketData = trinketData;
                    trinketIcon.gameObject.SetActive(true);
                    addressableSpriteHelperTrinket.StartSpriteLoad(characterHandle, TrinketData.AssetAddressIcon64);
                }
            }
            
            // Takes the first status effect flagged for the class passive HUD location. Later
            // matches are ignored, and no match leaves the passive hidden.
            ClientUnitState.ClientUnitStatusEffectStateData classPassiveStatusEffectState = 
                clientUnitStatusEffectStates.FirstOrDefault(s => s.statusEffectData.GetVisualizeInUILocation() == VisualizeInUILocation.ClassPassiveHudIcon);
            if (classPassiveStatusEffectState != null)
            {
                ClassPassiveData = classPassiveStatusEffectState.statusEffectData;
                ClassPassiveHandle = classPassiveStatusEffectState.statusEffectHandle;
                passiveIcon.gameObject.SetActive(true);
                addressableSpriteHelperPassive.StartSpriteLoad(characterHandle, ClassPassiveData.AssetAddressIconClassPassive);
            }
            
            using GenericPoolList<WorldHandle.Handle<WorldHandle.AbilityInUse>> virtualSceneAbilities = GenericPools.GetList(out List<WorldHandle.Handle<WorldHandle.AbilityInUse>> activeAbilityHandles,
                abilityDb.GetAllAbilitiesInUse(characterHandle));
            
            using GenericPoolList<WorldHandle.Handle<WorldHandle.Inventory>> virtualSceneItems = GenericPools.GetList(out List<WorldHandle.Handle<WorldHandle.Inventory>> virtualSceneInventoryHandles,
                inventoryDb.GetInventoryStates(characterHandle, InventoryLocationType.Paperdoll));

            // The loop walks the ability handles, but the target slot comes from each handle's
            // stored location index, not from i. A negative index is logged and an index past the
            // last slot is skipped silently. The loop stops once i reaches the slot count.
            for (int i = 0; i < activeAbilityHandles.Count && i < abilityUIs.Count; ++i)
            {
                WorldHandle.Handle<WorldHandle.AbilityInUse> activeAbilityHandle = activeAbilityHandles[i];
                int uiIndex = abilityDb.GetAbilityInUseLocationIndex(characterHandle, activeAbilityHandle);

                if (uiIndex < abilityUIs.Count)
                {
                    if (uiIndex < 0)
                    {
                        Log.Warning(LogGroups.UI, $"Ability {activeAbilityHandle} is at an invalid location: {uiIndex}");
                    }
                    else
                    {
                        AbilityUI abilityUi = abilityUIs[uiIndex];
                        // If no AbilityData exists for the id, the slot keeps the empty state from
                        // Clear.
                        if (assetLibrary.TryGetData(abilityDb.GetAbilityInUseDataId(characterHandle, activeAbilityHandle), out AbilityData abilityData))
                        {
                            abilityUi.SetAbility(characterHandle, activeAbilityHandle, uiIndex, false, abilityData, abilityDb, statusEffectDb, unitCombatDb, true, false);
                        }
                    }
                }
            }

            for (int i = 0; i < virtualSceneInventoryHandles.Count; ++i)
            {
                WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle = virtualSceneInventoryHandles[i];
                EntityHandle itemEntHandle = inventoryDb.GetItemEntityHandle(characterHandle, inventoryHandle);
                InventoryLocation location = inventoryDb.GetInventoryLocation(characterHandle, inventoryHandle);
                // Only items in active equipment locations with resolvable item data are shown.
                // Their location index becomes a paperdoll type and then a slot index. Types with
                // no slot give -1 and are skipped.
                if (location.Type.IsActiveEquipmentLocation()
                    && InventoryDBHelper.TryGetItemData(itemEntHandle, worldStateRo, assetLibrary, out IItemable itemable))
                {
                    PaperdollLocationType locationType = PaperdollLocationTypeHelper.LocationIndexToPaperdollType(location.Index);
                    int inventoryIndex = GetInventoryItemIndex(locationType);
                    if (inventoryIndex >= 0)
                    {
                        InventoryItemUI inventoryItemUi = inventoryItemUIs[inventoryIndex];

                        // Only EquipmentData can earn the mastery frame; any other itemable gets
                        // the plain frame.
                        bool vestigeMasteryFrame = false;
                        if (itemable is EquipmentData equipable)
                        {
                            vestigeMasteryFrame = InventoryDBHelper.IsVestigeMastered(ownerEntHandle, equipable, worldEngineRo, worldStateRo, assetLibrary);
                        }
                        
                        inventoryItemUi.SetEquipment(virtualSceneInventoryHandles[i], -1, itemEntHandle, itemable, false);
                        inventoryItemUi.SetHudMasteryFrame(vestigeMasteryFrame);
                    }
                }
            }
            
            // The emblem follows the larger of these two stats. For example, values 4 and 7 look
            // up the tier for 7.
            int highestMaxDifficultyReachable = unitCombatDb.GetFunctionalStat(characterHandle, "YhryT6Wf");
            int highestNormalDifficultyReachable = unitCombatDb.GetFunctionalStat(characterHandle, "gQKLeQ3n");
            int difficultyMaxReached = Math.Max(highestMaxDifficultyReachable, highestNormalDifficultyReachable);
            DifficultyTierData difficultyTierData = DifficultyHelper.GetDifficultyTierData(assetLibrary.GetOrLoadGlobalGameData(), difficultyMaxReached, out int _);
            // If the tier has no visual entry, the rank icon's sprite and position stay unchanged.
            if (difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyTierData.Guid, out DifficultyTierVisualEntry visualEntry))
            {
                rankIcon.sprite = visualEntry.runStartEmblem;
                // Only the y of the anchored position varies; x is pinned to 0.
                rankIconRt.anchoredPosition = new Vector2(0f, !visualEntry.isUnrankedOrLegendary ? rankedEmblemNonUnrankedNonLegendaryOffset : rankedEmblemDefaultOffset);
            }

            if (setBonusDatas.Count <= 0)
            {
                setBonusDatas.AddRange(assetLibrary.GetOrLoadGlobalGameData().SetBonuses.SetBonusDatas);
            }
            
            // Without stats for the character, the vestige icons stay empty from Clear.
            if (unitCombatDb.TryGetStatsRo(characterHandle, out StatEntryListState.IReadonly statsRo))
            {
                using GenericPoolList<VestigeSetState> scratchVestigeSetStates = GenericPools.GetList(out List<VestigeSetState> vestigeSetStates);

                // Each set bonus stat with a positive value is paired with the first set
                // definition that shares its stat guid. Zero entries and unmatched guids are
                // dropped. The entry is stored through CopyTo into a new StatEntryState, not as
                // the read-only view.
                foreach (StatEntryState.IReadonly setBonusStatEntry in statsRo.GetSetBonusStatEntriesRo())
                {
                    foreach (VestigeSetData setBonusData in setBonusDatas)
                    {
                        if (setBonusStatEntry.StatValue > 0 && setBonusStatEntry.StatDataGuid == setBonusData.SetBonusStatGuid)
                        {
                            vestigeSetStates.Add(new VestigeSetState(setBonusData, setBonusStatEntry.CopyTo(new StatEntryState())));
                            break;
                        }
                    }
                }
                
                // Sorting happens before filtering and trimming, so TakeLast keeps the sets at the
                // end of the sorted order. Example: with six icons and eight sets that each have a
                // completed tier, the first two in sorted order are dropped. Sets with zero
                // completed tiers never show.
                vestigeSetVisualData.SortVestigeSetStates(vestigeSetStates, localizationRo);

                // Reassigning the local swaps in a new list, but the using statement above still
                // disposes the pooled list it was given.
                vestigeSetStates = vestigeSetStates
                    .Where(v => vestigeSetVisualData.GetNumCompletedTiers(v.vestigeSetData.SetTiers, v.statEntryState.StatValue).Item1 > 0)
                    .TakeLast(vestigeIconUIs.Count).ToList();

                // Icons are filled from index 0 in the kept order. Icons beyond the number of kept
                // sets stay empty.
                for (int i = 0; i < vestigeIconUIs.Count && i < vestigeSetStates.Count; ++i)
                {
                    vestigeIconUIs[i].Set(vestigeSetStates[i], ownerEntHandle);
                }
            }
        }

        /// <summary>
        /// Name-only variant that clears every slot. This call does not change ownerEntHandle.
        /// </summary>
        public void Set(string characterName)
        {
            Clear();
            playerName.SetText(characterName.Trim());
        }
        
        
        /// <summary>
        /// Returns true once some part of this row consumes the signal. The order is: the prompt
        /// shortcut, then the ability, item and vestige widgets in list order, then class, trinket
        /// and passive hover.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (ownerEntHandle.IsInvalid)
            {
                return false;
            }

            bool isSelectHUDInput = inputSignal.InputName == GameInputName.SelectHUD;
            bool isBGenericInput = inputSignal.InputName == GameInputName.BGeneric;

            // In Inspect, SelectHUD moves focus to the first vestige icon. In Return, SelectHUD or
            // BGeneric moves it back to the class button. BGeneric in Inspect is not consumed here
            // and falls through to the widgets.
            if (inputIconContainerState != InputIconContainerUI.State.NONE
                && (isSelectHUDInput || isBGenericInput))
            {
                if (inputIconContainerState == InputIconContainerUI.State.Inspect
                    && isSelectHUDInput)
                {
                    NavigationHelper.SetNavigationSelectable(vestigeIconUIs[0].Button.GetSelectable());
                    return true;
                }

                if (inputIconContainerState == InputIconContainerUI.State.Return
                    && (isSelectHUDInput || isBGenericInput))
                {
                    NavigationHelper.SetNavigationSelectable(GetClassButton().GetSelectable());
                    return true;
                }
            }
            
            foreach (AbilityUI ui in abilityUIs)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            foreach (InventoryItemUI ui in inventoryItemUIs)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            foreach (VestigeIconUI ui in vestigeIconUIs)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // Hover enter and exit for the class icon can come from the pointer or from
            // navigation. Any other input name on this button falls through.
            if (CharacterClassData != null
                && classUi.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter 
                    || inputSignal.InputName == GameInputName.NavEnter)
                {
                    OnClassHovered?.Invoke(CharacterClassData, ownerEntHandle, classUi.transform);
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit 
                         || inputSignal.InputName == GameInputName.NavExit)
                {
                    OnClassUnhovered?.Invoke();
                    return true;
                }
            }

            if (TrinketData != null
                && trinketUi.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter 
                    || inputSignal.InputName == GameInputName.NavEnter)
                {
                    OnTrinketHovered?.Invoke(TrinketData, ownerEntHandle, trinketUi.transform);
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit 
                         || inputSignal.InputName == GameInputName.NavExit)
                {
                    OnTrinketUnhovered?.Invoke();
                    return true;
                }
            }

            // The passive needs both its data and a valid handle, since its hover event passes the
            // handle on.
            if (ClassPassiveData != null
                && ClassPassiveHandle.IsValid
                && passiveUi.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter 
                    || inputSignal.InputName == GameInputName.NavEnter)
                {
                    OnPassiveHovered?.Invoke(ClassPassiveData, ClassPassiveHandle, ownerEntHandle, passiveUi.transform);
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit 
                         || inputSignal.InputName == GameInputName.NavExit)
                {
                    OnPassiveUnhovered?.Invoke();
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Inverse of the slot binding in Initialize. Unmapped locations return -1, which Set
        /// treats as having no slot.
        /// </summary>
        private int GetInventoryItemIndex(PaperdollLocationType paperdollLocation)
        {
            return paperdollLocation switch
            {
                PaperdollLocationType.WorldItem1 => 0,
                PaperdollLocationType.WorldItem2 => 1,
                PaperdollLocationType.Accessory1 => 2,
                PaperdollLocationType.Accessory2 => 3,
                PaperdollLocationType.Accessory3 => 4,
                PaperdollLocationType.Accessory4 => 5,
                PaperdollLocationType.Accessory5 => 6,
                PaperdollLocationType.Accessory6 => 7,
                PaperdollLocationType.Accessory7 => 8,
                _ => -1
            };
        }
    }
}
