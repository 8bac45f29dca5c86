/*
 * Screen controller for the store. It reacts to open, close and ownership-change events, chooses
 * which cosmetic sets the visual pages through, and keeps the visual's currency display current.
 * Opening builds the set list and shows the visual. The visual's filter callback rebuilds the list
 * from the hide-owned flag and the checked class boxes. Ownership changes for the local player
 * redraw the current page. On each tick, UpdateInternalWithVisual redraws the page when pagination
 * asks for it, and it pushes premium currency to the visual only when a hash of balance and query
 * status changes.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

namespace LansaLix {
   [ScreenName(ScreenName.Store)]
   public sealed class StoreScreen : BaseScreen<StoreScreenVisual, StoreScreen.Components> {
      protected override SystemId EventSystemId => SystemId.StoreScreen;

      /// <summary>
      /// Holds dependencies taken from the application state at init. inventoryDbRo comes from the
      /// client world state and is set to null on deinit; the other references are kept.
      /// </summary>
      public sealed class Components : BaseScreen<StoreScreenVisual, StoreScreen.Components>.Components {
         public AssetLibrary assetLibrary;
         public ClientAssetDB clientAssetDb;
         public NetworkSystem.State network;
         public InventoryDB.IReadonly inventoryDbRo;

         public override void InitInternal(ClientApplicationState appState, GameState gameState) {
            this.assetLibrary = appState.AssetLibrary;
            this.clientAssetDb = appState.ClientAssetDB;
            this.network = appState.Network;
            this.inventoryDbRo = appState.WorldClient.GetWorldStateRo().GetInventoryDBRo();
         }

         public override void DeinitInternal() {
            this.inventoryDbRo = null;
         }
      }

      public override ScreenName GetScreenName() => ScreenName.Store;
      public override string GetVisualResourceName() => StoreScreenVisual.ResourceName;
      public override bool DoesBlockInteractions() => false;

      /// <summary>
      /// Hash of the premium-currency state last pushed to the visual; UpdateInternalWithVisual
      /// compares against it on every tick.
      /// </summary>
      int lastPremiumCurrencyHash = -1;

      protected override void InitializeInternal(Components comps, [CanBeNull] IScreenOpenParams screenParams = null) {
         this.EventHandlers.Subscribe<EventOpenStoreScreen>(comps.events, this.HandleEventOpenStoreScreen);
         this.EventHandlers.Subscribe<EventCloseStoreScreen>(comps.events, this.HandleEventCloseStoreScreen);
         this.EventHandlers.Subscribe<EventOnCosmeticsOwnedUpdated>(comps.events, this.HandleEventOnCosmeticsOwnedUpdated);
      }

      /// <summary>
      /// The visual starts hidden until EventOpenStoreScreen arrives. Both callbacks route their
      /// work through AddCallback, whose lambdas receive the screen's Components. A selection
      /// raises EventOpenStoreBuyItemScreen with the entry and its ownership. A filter change
      /// passes a null visual, so RefreshCosmeticSets looks the visual up itself. Initialize and
      /// SetPremiumCurrency give the slots their databases and a starting balance before any page
      /// is drawn.
      /// </summary>
      protected override void OnRegisterVisual(StoreScreenVisual visual, Components comps) {
         visual.SetVisible(false);
         visual.OnStoreItemSelected = (StoreItemEntry entry, bool isOwned) => {
            AddCallback((Components a) => {
               a.events.AddEvent(EventOpenStoreBuyItemScreen.Create(entry, isOwned));
            });
         };
         visual.OnFilterUpdated = (bool hideFullyOwnedCosmeticPages) => {
            AddCallback((Components b) => {
               this.RefreshCosmeticSets(hideFullyOwnedCosmeticPages, null, b);
            });
         };
         visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB());
         visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
      }

      protected override void UpdateInternalWithVisual(StoreScreenVisual visual, Components comps) {
         if (!this.StandardUpdateWithVisual(visual, comps)) {
            return;
         }
         // Redraws the current page only when sets exist and the pagination helper has flagged a
         // refresh; RefreshItems clears that flag.
         if (visual.CosmeticSetDatas.Count > 0 && visual.RefreshNextTick) {
            visual.RefreshItems(comps.assetLibrary, comps.networkRo.LocalEntityHandleInWorld, comps.inventoryDbRo, comps.gamepadUIContextSystem);
         }
         
         // Balance and query status are folded into one hash. For example, a balance of 0 that
         // becomes 0 with a successful query advances with 0 then 1, so the hash differs and the
         // visual is updated even though the number stayed the same.
         VerifyHash hashValue = new VerifyHash(null);
         hashValue.Advance(comps.networkRo.PremiumCurrency);
         hashValue.Advance(comps.networkRo.HasSuccessfullyQueriedPremiumCurrency ? 1 : 0);
         int currentHash = hashValue.hash;
         if (this.lastPremiumCurrencyHash != currentHash) {
            this.lastPremiumCurrencyHash = currentHash;
            visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
         }
      }

      /// <summary>
      /// Builds the list of sets the visual pages through, keeping AllCosmeticSets order, and hands
      /// it to SetCosmeticSets, which ignores an unchanged list. A null visual argument is resolved
      /// through GetVisualSpecific; if it is still null, the call logs an error and stops. The
      /// pooled list goes back to the pool when the using block ends, and SetCosmeticSets copies
      /// its contents with AddRange.
      /// </summary>
      private void RefreshCosmeticSets(bool hideFullyOwnedCosmeticPages, StoreScreenVisual visual, Components comps) {
         if (visual == null) {
            visual = this.GetVisualSpecific();
         }
         if (visual == null) {
            Log.Error(LogGroups.UI, "Cannot refresh cosmetic sets if visual is null");
            return;
         }

         using (GenericPools.GetList(out List<CosmeticSetData> setsToShow)) {
            IReadOnlyList<CosmeticSetData> allSets = comps.assetLibrary.GetOrLoadGlobalGameData().AllCosmeticSets;
            EntityHandle entityHandle = comps.network.LocalEntityHandleInWorld;
            InventoryDB.IReadonly inventory = comps.inventoryDbRo;
            // The class filter is the set of checked checkboxes. With none checked, the class test
            // below is skipped and every remaining set passes.
            List<CharacterClassType> classFiltersToShow = visual.RadioButtons.Where(b => b.checkbox.IsChecked).Select(b => b.classType).ToList();
            foreach (CosmeticSetData set in allSets) {
               // A set counts as fully owned only when each cosmetic and each bundle in it is
               // owned; one unowned item keeps the set. A set with no cosmetics and no bundles
               // counts as fully owned, so it is dropped while the flag is on.
               if (hideFullyOwnedCosmeticPages) {
                  bool isFullyOwned = true;
                  foreach (CosmeticData cosmeticData in set.CosmeticDatas) {
                     if (!CosmeticsHelper.IsCosmeticOwned(entityHandle, cosmeticData.Guid, inventory)) {
                        isFullyOwned = false;
                        break;
                     }
                  }
                  foreach (CosmeticBundleData bundleData in set.CosmeticBundleDatas) {
                     if (!CosmeticsHelper.IsCosmeticOwned(entityHandle, bundleData.Guid, inventory)) {
                        isFullyOwned = false;
                        break;
                     }
                  }
                  if (isFullyOwned) {
                     continue;
                  }
               }
               // A set passes when at least one cosmetic or bundle lists a checked class in its
               // CharacterClassFilter. For example, with class A checked, a set holding one
               // cosmetic filtered to classes B and A passes. Items with an empty filter never
               // match, so a set made only of such items is dropped while any class is checked.
               if (classFiltersToShow.Count > 0) {
                  bool doesContainClassFilter = false;
                  foreach (CosmeticData cosmeticData in set.CosmeticDatas) {
                     foreach (CharacterClassType classFilter in cosmeticData.CharacterClassFilter) {
                        if (classFiltersToShow.Contains(classFilter)) {
                           doesContainClassFilter = true;
                           break;
                        }
                     }
                     if (doesContainClassFilter) {
                        break;
                     }
                  }
                  foreach (CosmeticBundleData cosmeticData in set.CosmeticBundleDatas) {
                     foreach (CharacterClassType classFilter in cosmeticData.CharacterClassFilter) {
                        if (classFiltersToShow.Contains(classFilter)) {
                           doesContainClassFilter = true;
                           break;
                        }
                     }
                     if (doesContainClassFilter) {
                        break;
                     }
                  }
                  if (!doesContainClassFilter) {
                     continue;
                  }
               }
               setsToShow.Add(set);
            }
            visual.SetCosmeticSets(setsToShow);
         }
      }

      /// <summary>
      /// Registers the store as a gamepad UI layer first. It then rebuilds the set list with owned
      /// pages included, still applying the checked class boxes, and shows the visual.
      /// </summary>
      private void HandleEventOpenStoreScreen(EventOpenStoreScreen ev, bool wasQueued, Components comps) {
         comps.events.AddEvent(EventGamepadUILayerAdded.Create(this.GetScreenName()));
         var visual = this.GetVisualSpecific();
         if (visual != null) {
            this.RefreshCosmeticSets(false, visual, comps);
            visual.SetVisible(true);
         }
      }
      /// <summary>
      /// Removes the gamepad UI layer and hides the visual; the current set list and page are left
      /// as they are.
      /// </summary>
      private void HandleEventCloseStoreScreen(EventCloseStoreScreen ev, bool wasQueued, Components comps) {
         comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
         var visual = this.GetVisualSpecific();
         if (visual != null) {
            visual.SetVisible(false);
         }
      }
      /// <summary>
      /// Ownership changes for other entities are ignored. For the local player, the current page
      /// is redrawn, so ownership indicators and currency icons follow the new inventory.
      /// </summary>
      private void HandleEventOnCosmeticsOwnedUpdated(EventOnCosmeticsOwnedUpdated ev, bool wasQueued, Components comps) {
         if (ev.WorldStateChange.EntityHandle != comps.networkRo.LocalEntityHandleInWorld) {
            return;
         }
         var visual = this.GetVisualSpecific();
         if (visual != null) {
            visual.RefreshItems(comps.assetLibrary, comps.network.LocalEntityHandleInWorld, comps.inventoryDbRo, comps.gamepadUIContextSystem);
         }
      }
   }
}
