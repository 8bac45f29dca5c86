/*
 * Runs the character customization screen. On registration it gathers hair equipment and face
 * decals for the visual and wires up its close, rename and confirm buttons. On the first update
 * that passes the standard checks, it loads the player's current skin tint, hair, hair tints and
 * face decals into the visual. On a later update it records a verification hash as a baseline, so
 * closing can detect unsaved edits. Confirming buffers a world command, and the screen closes when
 * a customization-set event names the local in-world entity. Closing fades out and then queues
 * events that unload the scene, destroy the screen, close the preview and remove the gamepad
 * layer.
 */
#nullable enable

using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LogType = LansaLix.Logging.LogType;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static LansaLix.VisualEffectsSystem.State;

namespace LansaLix {
  [ScreenName(ScreenName.CharacterCustomization)]
  public sealed class CharacterCustomizationScreen : BaseScreen<CharacterCustomizationScreenVisual, CharacterCustomizationScreen.Components> {
    /// <summary>
    /// DeinitInternal clears only the four world-state readers; the client, asset library, game
    /// data, asset DB and effects references stay assigned.
    /// </summary>
    public sealed class Components : BaseScreen<CharacterCustomizationScreenVisual, Components>.Components {
      public WorldClient                 worldClient           = null!;
      public WorldState.IReadonly        worldState            = null!;
      public InventoryDB.IReadonly       inventoryDbRo         = null!;
      public EquipmentDB.IReadonly       equipmentDbRo         = null!;
      public WorldGenerationDB.IReadonly worldGenerationDbRo   = null!;
      public AssetLibrary                assetLibrary          = null!;
      public GlobalGameData              globalGameData        = null!;
      public ClientAssetDB               clientAssetDb         = null!;
      public IFxRequest                  vfxState              = null!;

      public override void InitInternal(ClientApplicationState appState, GameState gameState) {
        worldClient         = appState.WorldClient;
        worldState          = appState.WorldClient.GetWorldStateRo();
        inventoryDbRo       = worldState.GetInventoryDBRo();
        equipmentDbRo       = worldState.GetEquipmentDBRo();
        worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
        assetLibrary        = appState.AssetLibrary;
        globalGameData      = assetLibrary.GetOrLoadGlobalGameData();
        clientAssetDb       = appState.ClientAssetDB;
        vfxState            = appState.VisualEffectsState;
      }

      public override void DeinitInternal() {
        worldState          = null!;
        inventoryDbRo       = null!;
        equipmentDbRo       = null!;
        worldGenerationDbRo = null!;
      }
    }

    protected override SystemId EventSystemId => SystemId.CharacterCustomizationScreen;
    
    public override ScreenName GetScreenName() {
      return ScreenName.CharacterCustomization;
    }

    public override string GetVisualSceneToLoad() {
      return "CharacterCustomization";
    }

    public override string GetVisualResourceName() {
      return "CharacterCustomizationScreenVisual";
    }

    public override bool ShouldDrawWorldBehind() {
      return false;
    }

    protected override LoadingScreen.DisplayParams GetFadeTransitionParams() {
      return DefaultFullScreenFadeTransition;
    }

    protected override void InitializeInternal(Components comps, IScreenOpenParams? screenParams = null) {
      // A confirmed save ends here: the world reports the change through this event, and the
      // handler closes the screen for the local player.
      EventHandlers.Subscribe<EventOnCharacterCustomizationSet>(comps.events, HandleEventOnCharacterCustomizationSet, true, logType: LogType.Debug);
      screenStateHelper.CheckCloseScreen();
      // Both values reset on every initialize: isSet false makes the next update reload the saved
      // look, and originalHash -1 means no baseline hash has been taken yet.
      isSet = false;
      originalHash = -1;
    }

    protected override void OnRegisterVisual(CharacterCustomizationScreenVisual visual, Components comps) {
      using UsingGenericPoolObject<List<EquipmentData>> _ = GenericPools.GetList(out List<EquipmentData> hairs);
      foreach (EquipmentData equipment in comps.assetLibrary.GetDataList<EquipmentData>()) {
        if (equipment.EquipmentType == EquipmentType.Hair) {
          hairs.Add(equipment);
        }
      }

      IReadOnlyList<CharacterFaceDecalData> faceDecals = comps.assetLibrary.GetDataList<CharacterFaceDecalData>();

      // Any difference between the current hash and the baseline opens a dialog. Yes runs the
      // confirm handler, No closes without saving, and Cancel or Escape (mapped to button 3) does
      // nothing. While the baseline is still -1, the dialog opens unless the visual's hash is also
      // -1.
      visual.OnXButtonSelected = () => {
        AddCallback(c => {
          if (visual.GetVerifyHash() != originalHash) {
            SimpleDialogScreenVisual.OpenParams openUnsavedChangesDialogParams = new() {
              titleDialogType = DialogType.UnsavedChangesConfirmation,
              button1Option = DialogOptionType.Yes,
              button1Callback = () => AddCallback(_ => { visual.OnConfirmButtonSelected?.Invoke(); }),
              button2Option = DialogOptionType.No,
              button2Callback = () => AddCallback(_ => { CloseScreen(c); }),
              button3Option = DialogOptionType.Cancel,
              button3Callback = () => { },
              escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button3,
            };

            c.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, openUnsavedChangesDialogParams));
            // Returning here leaves the screen open until the dialog's callbacks decide what
            // happens.
            return;
          }

          CloseScreen(c);
        });
      };
      
      visual.OnNameChangeButtonSelected = () => {
        AddCallback(c => {
          c.events.AddEvent(EventOpenNameChangeScreen.Create());
        });
      };

      visual.OnConfirmButtonSelected = () => {
        AddCallback(c => {
          // The screen isn't closed here; closing waits for HandleEventOnCharacterCustomizationSet
          // to receive the world's confirmation.
          screenStateHelper.Lock(visual);

          Color skinColor = visual.GetSkinColor();
          // Hairstyle to use
          EquipmentData? hairData = visual.GetHair();
          // Main and accent hair colors
          Color hairColor0 = visual.GetHairMainColor();
          Color hairColor1 = visual.GetHairAccentColor();
          List<CharacterFaceDecalPlacement> faceDecalUIInfo = visual.GetFaceDecals();
          // The call's result isn't used and the same list is sent below, so the conversion works
          // on faceDecalUIInfo itself.
          CharacterFaceDecalHelper.ConvertDecalUIToPlacements(faceDecalUIInfo, c.assetLibrary);
          
          // The hair colors go in as main then accent, the same index order (0, 1) that the update
          // reads back. With no hair selected, an empty string is sent as the guid.
          c.worldClient.BufferWorldCommand(new WorldCommandSetPlayerCustomization(
            c.networkRo.LocalEntityHandleInWorld,
            ColorHelper.ToFixColor3(skinColor),
            hairData?.Guid ?? string.Empty,
            new List<FixColor3> { ColorHelper.ToFixColor3(hairColor0), ColorHelper.ToFixColor3(hairColor1) },
            faceDecalUIInfo));
        });
      };

      visual.Initialize(
        comps.networkRo.LocalEntityHandleInWorld,
        hairs.AsReadOnly(),
        faceDecals,
        comps.clientAssetDb,
        comps.events.GetEventDB(),
        comps.resources,
        comps.assetLibrary,
        comps.globalGameData);

      bool isInHub = WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo);
      visual.SetIsInHub(isInHub);
      visual.SetPlayerDisplayName(lastPlayerName);
      // This layer is removed again by the EventGamepadUILayerRemoved queued in CloseScreen.
      comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
    }

    protected override void UpdateInternalWithVisual(CharacterCustomizationScreenVisual visual, Components comps) {
      // A false result skips the whole update, including the one-time load below.
      if (!StandardUpdateWithVisual(visual, comps)) {
        return;
      }

      EntityHandle playerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
      string displayName = comps.worldState.GetUnitCombatDBRo().GetDisplayName(playerEntityHandle);
      // The display name is read on every update but pushed only when it changes, so a rename made
      // from the name change screen shows up without reopening.
      if (lastPlayerName != displayName) {
        lastPlayerName = displayName;
        visual.SetPlayerDisplayName(lastPlayerName);
      }

      // This runs once per initialize: each value is the player's saved one where present,
      // otherwise a global default.
      if (!isSet) {
        if (comps.inventoryDbRo.TryGetCharacterBodyTint(playerEntityHandle, out FixColor3 characterBodyTint)) {
          visual.SetSkinColor(characterBodyTint.ToColor());
        } else {
          visual.SetSkinColor(comps.globalGameData.GetDefaultCharacterBodyTint().ToColor());
        }

        IEnumerable<EquipmentData> innateEquipment = InventoryDBHelper.GetEquipmentFromLocation(playerEntityHandle, InventoryLocationType.Innate, comps.inventoryDbRo, comps.equipmentDbRo, comps.assetLibrary);
        // Clearing first means a player without innate hair equipment shows no hair rather than a
        // leftover choice; only the first hair item found is used.
        visual.SetHair(null);
        foreach (EquipmentData equipment in innateEquipment) {
          if (equipment.EquipmentType == EquipmentType.Hair) {
            visual.SetHair(equipment);
            break;
          }
        }

        comps.inventoryDbRo.TryGetCharacterHairTints(playerEntityHandle, out IReadOnlyList<FixColor3> fixedHairTints);
        // Slot i takes the saved tint if the list has more than i entries, otherwise the primary
        // (i = 0) or secondary (i = 1) default. For example, a saved list of one tint gives that
        // tint as the main color and the default secondary as the accent.
        for (int i = 0; i < 2; i++) {
          Color hairTint = Color.white;
          if (fixedHairTints.Count > i) {
            hairTint = fixedHairTints[i].ToColor();
          } else if (i == 0) {
            hairTint = comps.assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterPrimaryHairTint().ToColor();
          } else if (i == 1) {
            hairTint = comps.assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterSecondaryHairTint().ToColor();
          }

          if (i == 0) {
            visual.SetHairMainColor(hairTint);
          } else if (i == 1) {
            visual.SetHairAccentColor(hairTint);
          }
        }

        if (comps.inventoryDbRo.TryGetCharacterFaceDecals(playerEntityHandle, out IReadOnlyList<CharacterFaceDecalPlacement>? decals)) {
          // The read-only list is copied because the conversion below rewrites the list it
          // receives.
          List<CharacterFaceDecalPlacement> placements = new(decals);
          CharacterFaceDecalHelper.ConvertDecalPlacementsToUI(placements, comps.assetLibrary);
          visual.SetFaceDecals(placements, comps.assetLibrary);
        } else {
          visual.SetFaceDecals(Array.Empty<CharacterFaceDecalPlacement>(), comps.assetLibrary);
        }

        // The customized entity is the in-world handle; the preview is told whether it is also the
        // local hero handle.
        bool isLocalHero = playerEntityHandle == comps.networkRo.LocalEntityHandle;
        visual.CharacterPreview.Set(playerEntityHandle, isLocalHero, comps.vfxState, comps.worldState);
        visual.SetVisible(true);
        isSet = true;

        // Returning here defers the baseline hash to the next update, after the loaded values have
        // been applied to the visual.
        return;
      }

      // The baseline is taken once and kept until InitializeInternal resets it, so every later
      // close compares against the loaded look.
      if (isSet && originalHash == -1) {
        originalHash = visual.GetVerifyHash();
      }

      // The preview is refreshed on every update after loading.
      visual.CharacterPreview.UpdateUI(comps.vfxState, comps.worldState);
    }

    /// <summary>
    /// Customization events arrive for any player, so the handler only acts when the event names
    /// the local in-world entity.
    /// </summary>
    private void HandleEventOnCharacterCustomizationSet(EventOnCharacterCustomizationSet ev, bool wasQueued, Components comps) {
      // Only close if the change applies to the local player
      if (ev.WorldStateChange.PlayerEntityHandle == comps.networkRo.LocalEntityHandleInWorld) {
        CloseScreen(comps);
      }
    }

    private void CloseScreen(Components comps) {
      // The close steps run only once the fade transition reaches its callback. The events are
      // then queued in the order shown.
      DoFadeTransitionToCloseScreen(comps, c => {
        // Destroy visuals before destroying screen to ensure camera cleans up properly as it does not always receive monobehaviour events correctly
        c.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
        // Destroy screen
        c.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
        // Closing the preview and removing the gamepad layer undo what OnRegisterVisual and the
        // first update set up.
        c.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.CharacterCustomization));
        c.events.AddEvent(EventGamepadUILayerRemoved.Create());
      });
    }

    /// <summary>
    /// isSet marks that the saved look was loaded, lastPlayerName caches the last shown name, and
    /// originalHash holds the baseline hash, or -1 when none exists.
    /// </summary>
    private bool   isSet           = false;
    private string lastPlayerName  = string.Empty;
    private int    originalHash    = -1;
  }
}
