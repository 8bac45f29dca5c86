/*
 * Keeps a map from entity handles to the EquipmentVisualController on each entity's Unity unit
 * while the game is in the World state, and uses it to decide which equipment assets the client
 * asset DB holds for each entity. Each Update runs three steps in order: drop controllers whose
 * entity has left the entity DB, the inventory DB or the Unity unit controllers; register
 * controllers for unit contents that have an inventory; then, for controllers marked dirty, load
 * assets for inventory equipment and attached cosmetics and unload the rest. The map lives in
 * State, taken from the application state, and is emptied on world transition out.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Rendering;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix {
  public sealed class UpdateEquipmentVisualsSystem : EcsSystem<UpdateEquipmentVisualsSystem.Components> {
    public sealed class Components : EcsComponents {
      public EntityDB.IReadonly entityDB;
      public InventoryDB.IReadonly inventoryDB;
      public EquipmentDB.IReadonly equipmentDB;
      public CharacterClassDB.IReadonly characterClassDbRo;
      public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
      public ClientAssetDB clientAssetDB;
      public LansaLix.EcsEventSystem.EventSystemState events;
      public CreateUnityEntitiesSystem.State unityEntities;
      public State equipmentVisuals;

      /// <summary>
      /// Every DB comes from the predicted world state, so visuals track predicted inventory and
      /// equipment.
      /// </summary>
      public override void Init(ClientApplicationState appState, GameState gameState) {
        entityDB = appState.WorldClient.GetPredictedWorldStateRo().GetEntityDBRo();
        inventoryDB = appState.WorldClient.GetPredictedWorldStateRo().GetInventoryDBRo();
        equipmentDB = appState.WorldClient.GetPredictedWorldStateRo().GetEquipmentDBRo();
        characterClassDbRo = appState.WorldClient.GetPredictedWorldStateRo().GetCharacterClassDBRo();
        assetLibrary = appState.GetAssetLibrary();
        clientAssetDB = appState.ClientAssetDB;
        events = appState.EventSystemState;
        unityEntities = appState.UnityEntities;
        equipmentVisuals = appState.EquipmentVisuals;
      }

      /// <summary>
      /// Only the four DB references are cleared; the asset library, asset DB, events, Unity
      /// entities and controller state stay referenced.
      /// </summary>
      public override void Deinit() {
        entityDB = null;
        inventoryDB = null;
        equipmentDB = null;
        characterClassDbRo = null;
      }
    }

    public sealed class State {
      public Dictionary<EntityHandle, EquipmentVisualController> EquipmentVisualControllers { get; } =
        new Dictionary<EntityHandle, EquipmentVisualController>();
      
      public void RemoveAllControllers() {
        // Keys are copied into a pooled list first because RemoveControllers removes entries from
        // the dictionary, which would break enumeration over its own Keys.
        using (ListPool<EntityHandle>.Get(out List<EntityHandle> equipmentControllersToRemove)) {
          equipmentControllersToRemove.AddRange(EquipmentVisualControllers.Keys);
          RemoveControllers(equipmentControllersToRemove);
        }
      }

      /// <summary>
      /// Every handle must already be a key, since the indexer throws on a missing or repeated
      /// handle; data viewers are unregistered before the entry is dropped.
      /// </summary>
      public void RemoveControllers(IEnumerable<EntityHandle> equipmentControllersToRemove) {
        foreach (EntityHandle equipmentControllerToRemove in equipmentControllersToRemove) {
          EquipmentVisualControllers[equipmentControllerToRemove].UnregisterDataViewers();
          EquipmentVisualControllers.Remove(equipmentControllerToRemove);
        }
      }
    }
    
    public override void OnEnterState_WorldTransitionOut(
      Components comps, 
      bool transitionInFailed
    ) {
      // Runs whether or not the transition in failed, so no controller carries over into the next
      // world.
      comps.equipmentVisuals.RemoveAllControllers();
    }

    public override void Update(Components comps, GameState gameState) {
      if (gameState == GameState.World) {
        // Removal runs before adding and loading runs last, so a controller registered this frame
        // is handled by the asset step in the same Update if it is already dirty.
        RemoveStaleControllers(comps);
        AddControllers(comps);
        LoadAndUnloadEquipmentAssets(comps);
      }
    }

    private void RemoveStaleControllers(Components comps) {
      // Stale handles are collected and removed after the loop, because removing from the
      // dictionary while enumerating it throws.
      using (ListPool<EntityHandle>.Get(out List<EntityHandle> staleEquipmentControllers)) {
        foreach (KeyValuePair<EntityHandle, EquipmentVisualController> kvp in comps.equipmentVisuals.EquipmentVisualControllers) {
          var entity = kvp.Key;
          if (!comps.entityDB.GetHasEntity(entity) ||
              !comps.inventoryDB.GetHasEntity(entity) ||
              !comps.unityEntities.WorldUnitControllers.ContainsKey(entity)) {
            staleEquipmentControllers.Add(entity);
          }
        }

        comps.equipmentVisuals.RemoveControllers(staleEquipmentControllers);
      }
    }

    private void AddControllers(Components comps) {
      foreach (KeyValuePair<EntityHandle, WorldUnitControllerContent> kvp in comps.unityEntities.WorldUnitControllerContents) {
        EntityHandle entity = kvp.Key;
        WorldUnitControllerContent content = kvp.Value;
        // Skips entities without an inventory and ones already registered, so Setup runs once per
        // registration.
        if (!comps.inventoryDB.GetHasEntity(entity) ||
            comps.equipmentVisuals.EquipmentVisualControllers.ContainsKey(entity)) {
          continue;
        }

        var equipmentVisualController = content.GetComponent<EquipmentVisualController>();
        if (equipmentVisualController) {
          equipmentVisualController.Setup(entity, entity, comps.clientAssetDB, true);
          comps.equipmentVisuals.EquipmentVisualControllers[entity] = equipmentVisualController;
        }
        else {
          // Nothing is registered here, so this error repeats on every World-state Update while
          // the entity keeps its unit.
          Log.Error(LogGroups.Gameplay, "An entity has configurable equipment but no EquipmentVisualController component to handle it: " + entity);
        }
      }
    }

    private void LoadAndUnloadEquipmentAssets(Components comps) {
      var assetLibrary = comps.assetLibrary;
      foreach (KeyValuePair<EntityHandle, EquipmentVisualController> kvp in comps.equipmentVisuals.EquipmentVisualControllers) {
        // Clean controllers are skipped; the flag is cleared below so each dirty mark triggers one
        // reload pass.
        if (!kvp.Value.IsLoadedEquipmentDirty) {
          continue;
        }

        // The following will load the equipment assets and unload equipment that no longer exists.

        kvp.Value.IsLoadedEquipmentDirty = false;
        var entity = kvp.Key;

        // When equipment gets removed, we want to unload the asset.  We do this by retrieving all the assets that
        // start with "equipment-" and deleting them unless they're still found loading in the logic below.
        using (GenericPools.GetList(out List<string> entityAssetIdsToUnload)) {
          // Unload candidates start as every asset of this entity whose name has the equipment-
          // prefix, and each asset still wanted is taken off the list. For example, with assets a
          // and b loaded and only a still wanted, only b is unloaded.
          comps.clientAssetDB.GetAssetNamesWithPrefix(entity, "equipment-", entityAssetIdsToUnload);

          // Load items in inventory
          foreach (WorldHandle.Handle<WorldHandle.Inventory> inventoryState in comps.inventoryDB.GetInventoryStates(entity)) {
            EntityHandle equipmentEntityHandle = comps.inventoryDB.GetItemEntityHandle(entity, inventoryState, true);
            // Only inventory items found in the equipment DB count; items with no data or an empty
            // address are neither loaded nor kept off the unload list.
            if (comps.equipmentDB.GetHasEntity(equipmentEntityHandle)) {
              string equipmentKey = comps.equipmentDB.GetEquipmentDataId(equipmentEntityHandle);
              if (assetLibrary.TryGetData(equipmentKey, out EquipmentData idEquipmentView, true)) {
                string addressableURI = idEquipmentView.AssetAddress;
                if (!String.IsNullOrEmpty(addressableURI)) {
                  comps.clientAssetDB.LoadResource(
                    entity,
                    comps.events.GetEventDB(),
                    addressableURI,
                    idEquipmentView.GetAssetIdentifier());
                  entityAssetIdsToUnload.Remove(idEquipmentView.GetAssetIdentifier());
                }
              }
            }
          }

          // Load cosmetics
          using (GenericPools.GetList(out List<CosmeticState> attachedCosmetics)) {
            foreach (CosmeticState cosmeticState in CosmeticsHelper.GetAttachedCosmetics(
                       attachedCosmetics, entity, comps.inventoryDB, comps.characterClassDbRo, comps.assetLibrary)) {
              string cosmeticKey = cosmeticState.GetCosmeticGuid();
              // Cosmetics count only if their data has an equipment type, and each can keep both
              // an equipped and an unequipped asset loaded.
              if (assetLibrary.TryGetData(cosmeticKey, out CosmeticData idCosmeticView, true) && idCosmeticView.HasEquipmentType()) {
                // Load the equipment visual asset if there is one.
                string addressableURI = idCosmeticView.AssetAddress;
                if (!String.IsNullOrEmpty(addressableURI)) {
                  comps.clientAssetDB.LoadResource(
                    entity,
                    comps.events.GetEventDB(),
                    addressableURI,
                    idCosmeticView.GetAssetIdentifier());
                  entityAssetIdsToUnload.Remove(idCosmeticView.GetAssetIdentifier());
                }

                // Load the unequipped asset if there is one.
                addressableURI = idCosmeticView.AssetAddressUnequipped;
                if (!String.IsNullOrEmpty(addressableURI)) {
                  comps.clientAssetDB.LoadResource(
                    entity,
                    comps.events.GetEventDB(),
                    addressableURI,
                    idCosmeticView.GetAssetUnequippedIdentifier());
                  entityAssetIdsToUnload.Remove(idCosmeticView.GetAssetUnequippedIdentifier());
                }
              }
            }
          }

          using (GenericPools.GetList(out List<IEquipmentVisual> equippedEquipment)) {
            // Assets of equipment the controller is showing right now are kept, even if no item or
            // cosmetic asked for them this pass.
            kvp.Value.GetActiveEquipment(equippedEquipment);
            foreach (IEquipmentVisual equipmentVisual in equippedEquipment) {
              entityAssetIdsToUnload.Remove(equipmentVisual.GetAssetIdentifier());
            }
          }

          // Unload assets that weren't reloaded.
          foreach (string str in entityAssetIdsToUnload) {
            // Whatever remains has the prefix but was not wanted this pass.
            comps.clientAssetDB.UnloadResource(entity, str);
          }
        }
      }
    }
  }
}
