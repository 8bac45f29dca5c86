/*
 * Runs the draft screen where the local player picks an ability upgrade, a passive status effect,
 * a new ability, an item, or an ability ascension, or rerolls or passes the offer. An open event
 * fills the visual. Visual callbacks queue handlers through AddCallback, and most handlers buffer
 * a world command, raise draft and close events, and record an analytics event of the offered and
 * chosen options. Picking a new ability with no free allowed slot opens the swap screen, and the
 * choice waits in two fields until an allowed ability-bar slot is selected. Item picks keep the
 * screen open until an item-draft update arrives and unlocks it.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using System;
using System.Linq;
using System.Collections.Generic;
using LansaLix.AnalyticsTracking;
using LansaLix.EcsEventSystem;
using LansaLix.UI;
using UnityEngine;
using LansaLix.SharedDataLoader;
using static LansaLix.Ares.ItemDraftHelper;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
	[ScreenName(ScreenName.UpgradeDraft)]
	public sealed class UpgradeDraftScreen : BaseScreen<UpgradeDraftScreenVisual, UpgradeDraftScreen.Components>
	{
		/// <summary>
		/// Caches read-only views of the world-state databases and app services that the handlers
		/// below take as their last parameter.
		/// </summary>
		public sealed class Components : BaseScreen<UpgradeDraftScreenVisual, Components>.Components
		{
			public LansaLix.Ares.WorldState.IReadonly worldStateRo;
			public LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo;
			public LansaLix.Ares.ItemDraftDB.IReadonly itemDraftDbRo;
			public LansaLix.Ares.AbilityDB.IReadonly abilityDbRo;
			public LansaLix.Ares.AbilityDraftDB.IReadonly abilityDraftDbRo;
			public LansaLix.Ares.StatusEffectDB.IReadonly statusEffectDbRo;
			public LansaLix.Ares.AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo;
			public LansaLix.Ares.DraftContextDB.IReadonly draftContextDbRo;
			public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDbRo;
			public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
			public ClientAssetDB clientAssetDb;
			public LansaLix.Ares.WorldClient worldClient;
			public AnalyticsIdentity.IReadonly analyticsIdentity;

			/// <summary>
			/// Every database view comes from the one world-state view taken from the world client,
			/// so all lookups read the same world state.
			/// </summary>
			public override void InitInternal(ClientApplicationState appState, GameState gameState)
			{
				this.worldStateRo = appState.WorldClient.GetWorldStateRo();
				this.inventoryDbRo = this.worldStateRo.GetInventoryDBRo();
				this.itemDraftDbRo = this.worldStateRo.GetItemDraftDBRo();
				this.abilityDbRo = this.worldStateRo.GetAbilityDBRo();
				this.abilityDraftDbRo = this.worldStateRo.GetAbilityDraftDBRo();
				this.statusEffectDbRo = this.worldStateRo.GetStatusEffectDBRo();
				this.abilityAscensionDraftDbRo = this.worldStateRo.GetAbilityAscensionDraftDBRo();
				this.draftContextDbRo = this.worldStateRo.GetDraftContextDBRo();
				this.worldGenerationDbRo = this.worldStateRo.GetWorldGenerationDBRo();
				this.assetLibrary = appState.AssetLibrary;
				this.clientAssetDb = appState.ClientAssetDB;
				this.worldClient = appState.WorldClient;
				this.analyticsIdentity = appState.GetAnalyticsIdentityRo();
			}

			/// <summary>
			/// Releases the cached world-state database views when the screen's components are torn
			/// down.
			/// </summary>
			public override void DeinitInternal()
			{
				this.worldStateRo = null;
				this.inventoryDbRo = null;
				this.itemDraftDbRo = null;
				this.abilityDbRo = null;
				this.abilityDraftDbRo = null;
				this.statusEffectDbRo = null;
				this.abilityAscensionDraftDbRo = null;
				this.draftContextDbRo = null;
				this.worldGenerationDbRo = null;
			}
		}

		/// <summary>
		/// Set from each open event; OnRerollSelected and OnPassAndHealSelected branch on it to
		/// pick which world command and check to use.
		/// </summary>
		private UpgradeDraftScreenVisual.DraftMode draftMode;
		/// <summary>
		/// Holds the ability picked in an unlock draft while the player chooses a slot for it on
		/// the swap screen; non-null means an unlock is pending.
		/// </summary>
		private AbilityData chosenAbilityForDraft;
		/// <summary>
		/// Interactable of the pending unlock draft, paired with chosenAbilityForDraft; reset to
		/// InvalidEntity whenever the pending choice is finished or dropped.
		/// </summary>
		private EntityHandle pendingChooseAbilityInteractable = EntityHandle.InvalidEntity;
		/// <summary>
		/// Location indices 0 through 6, used by OnAbilitySelected in place of the database query
		/// when allowBypass is true.
		/// </summary>
		private static readonly List<int> BypassList = new List<int> { 0, 1, 2, 3, 4, 5, 6 };

		protected override SystemId EventSystemId => SystemId.UpgradeDraftScreen;

		public override ScreenName GetScreenName() => ScreenName.UpgradeDraft;

		public override string GetVisualResourceName() => "UpgradeDraftScreenVisual";

		/// <summary>
		/// True from a close request for the local player until the next open event clears it; it
		/// is set even when the outro video is still playing.
		/// </summary>
		public bool IsClosing { get; private set; }

		/// <summary>
		/// The screen blocks other interactions only while open with a visual and mid-transition;
		/// an outro video does not block, so play can resume while it runs.
		/// </summary>
		public override bool DoesBlockInteractions()
		{
			UpgradeDraftScreenVisual visual = this.GetVisualSpecific();
			if (this.IsOpen() == false || visual == null)
				return false;

			bool inTransition = visual.IsTweenableActive || visual.IsVideoPlaying || visual.IsAnyEntryLoading;
			return inTransition && visual.IsOutroVideoPlaying == false;
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			// Open and close events for this screen, ability-bar slot picks used to finish a swap,
			// and item-draft updates that unlock the screen after an item pick.
			EventHandlers.Subscribe<EventOpenUpgradeDraftScreen>(comps.events, this.HandleEventOpenUpgradeDraftScreen);
			EventHandlers.Subscribe<EventCloseUpgradeDraftScreen>(comps.events, this.HandleEventCloseUpgradeDraftScreen);
			EventHandlers.Subscribe<EventAbilitySlotSelected>(comps.events, this.HandleEventAbilitySelectedInAbilityBar);
			EventHandlers.Subscribe<EventOnItemDraftUpdated>(comps.events, this.HandleEventOnItemDraftUpdated);
		}

		protected override void OnRegisterVisual(UpgradeDraftScreenVisual visual, Components comps)
		{
			// Selection callbacks lock the visual at once on the UI call, then queue the real
			// handler through AddCallback so it runs with the Components instance. Hover, reroll
			// and pass callbacks below do not lock.
			visual.OnAbilityUpgradeSelected = (interactableHandle, abilityUpgradeData, abilityInUseHandle) =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnAbilityUpgradeSelected(interactableHandle, abilityUpgradeData, abilityInUseHandle, comps));
			};

			visual.OnStatusEffectPassiveSelected = (interactableHandle, statusEffectData) =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnStatusEffectPassiveSelected(interactableHandle, statusEffectData, comps));
			};

			visual.OnAbilitySelected = (interactableHandle, abilityData) =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnAbilitySelected(interactableHandle, abilityData, false, comps));
			};

			visual.OnItemSelected = (draftContextHandle, itemHandle) =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnItemSelected(draftContextHandle, itemHandle, comps));
			};

			visual.OnAbilityAscensionSelected = (interactableHandle, abilityUpgradeData, abilityInUseHandle) =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnAbilityAscensionSelected(interactableHandle, abilityUpgradeData, abilityInUseHandle, comps));
			};

			// Hover work is queued like the selections but never locks the visual, so hovering
			// stays possible while a choice is pending.
			visual.OnCardHovered = (card, isRightmostCard) =>
			{
				AddCallback((comps) => this.OnCardHovered(card, isRightmostCard, comps));
			};

			visual.OnCardUnhovered = () =>
			{
				AddCallback((comps) => this.OnUnhovered(comps));
			};

			// Moves gamepad focus to the first vestige icon on the card whose GameObject is
			// active; with no active icon the focus is left where it was.
			visual.OnCardXGenericPressed = (card) =>
			{
				AddCallback((comps) =>
				{
					foreach (VestigeIconUI icon in card.VestigeIcons)
					{
						if (icon.gameObject.activeSelf == true)
						{
							NavigationHelper.SetNavigationSelectable(icon.Button.GetSelectable());
							return;
						}
					}
				});
			};

			// Like card tooltips, vestige tooltips move to the card's right side on the rightmost
			// card; unlike them, they open inward over the card rather than outward beside it.
			visual.OnVestigeIconHovered = (vestigeSetState, card, isRightmostCard) =>
			{
				AddCallback((comps) =>
				{
					// Example: on the rightmost card the tooltip anchors RightTop at the card's
					// right position, with the left position as the flipped fallback; on any other
					// card the sides swap.
					var anchor = isRightmostCard == true ? TooltipAnchor.RightTop : TooltipAnchor.LeftTop;
					var tooltipPos = isRightmostCard == true ? card.RightTooltipPos : card.LeftTooltipPos;
					var tooltipPosFlipped = isRightmostCard == true ? card.LeftTooltipPos : card.RightTooltipPos;
					comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, vestigeSetState, tooltipPos, tooltipPosFlipped, anchor));
				});
			};

			visual.OnVestigeIconUnhovered = () =>
			{
				AddCallback((comps) =>
				{
					comps.events.AddEvent(EventUnhoverUI.Create());
				});
			};

			// Closing a vestige tooltip from the gamepad also hands focus back to the card's own
			// button.
			visual.OnVestigeIconGamepadCloseInputPressed = (card) =>
			{
				AddCallback((comps) =>
				{
					comps.events.AddEvent(EventUnhoverUI.Create());
					NavigationHelper.SetNavigationSelectable(card.Button.GetSelectable());
				});
			};

			visual.OnLeaveSelected = () =>
			{
				screenStateHelper.Lock(visual);
				AddCallback((comps) => this.OnLeaveSelected(comps));
			};

			visual.OnRerollSelected = (interactableHandle, itemDraftContextHandle) =>
			{
				AddCallback((comps) => this.OnRerollSelected(interactableHandle, itemDraftContextHandle, comps));
			};

			visual.OnPassSelected = (interactableHandle, itemDraftContextHandle) =>
			{
				AddCallback((comps) => this.OnPassAndHealSelected(interactableHandle, itemDraftContextHandle, comps));
			};

			// Once the intro animation ends, the screen asks for a default gamepad layer with no
			// location.
			visual.OnIntroAnimationCompleted = () =>
			{
				AddCallback((comps) =>
				{
					comps.events.AddEvent(EventGamepadRequestDefaultLayerAdded.Create(GamepadUILayerLocation.NONE));
				});
			};

			// Initialized after every callback above is assigned, so the visual has its handlers
			// in place from the start.
			visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
		}

		protected override void UpdateInternalWithVisual(UpgradeDraftScreenVisual visual, Components comps)
		{
			// Nothing further runs when the standard update reports the screen should not update
			// this frame.
			if (StandardUpdateWithVisual(visual, comps) == false)
				return;

			// One-shot request from the visual: the flag is cleared first so the mouse-over check
			// runs once per request against the control the mouse currently highlights.
			if (visual.ForceCheckMouseOverCards == true)
			{
				visual.ForceCheckMouseOverCards = false;
				visual.TryForceCheckMouseOverCards(comps.input.curHighlightedByMouse);
			}
		}

		/// <summary>
		/// Fills the visual from the open event, but only for the local player's own draft and only
		/// when a visual exists; otherwise the event is ignored.
		/// </summary>
		private void HandleEventOpenUpgradeDraftScreen(EventOpenUpgradeDraftScreen ev, bool wasQueued, Components comps)
		{
			EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandle;
			if (localPlayerHandle.IsInvalid == true)
				return;

			if (localPlayerHandle != ev.SourceEntityHandle)
				return;

			UpgradeDraftScreenVisual visual = GetVisualSpecific();
			if (visual == null)
				return;

			// Reopening clears a closing state left from an earlier close.
			IsClosing = false;
			draftMode = ev.Mode;

			// The gamepad layer is told to wait for the transition before the visual starts
			// showing the new draft.
			comps.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
			// Passes every option list the event carries, with the world views and asset library
			// the visual needs to build its cards.
			visual.Set
			(
				setMode: ev.Mode,
				setPlayerHandle: ev.SourceEntityHandle,
				setInteractableHandle: ev.InteractableHandle,
				setDraftContextHandle: ev.DraftContextHandle,
				setAbilityUpgradeDatas: ev.AbilityUpgradeDatas,
				setAbilityDatas: ev.AbilityDatas,
				setItems: ev.ItemDraftDescs,
				setPassiveStatusEffects: ev.PassiveStatusEffectDatas,
				setPassiveRarities: ev.PassiveStatusEffectRarities,
				setIsRerollAllowed: ev.IsRerollAllowed,
				setRerollCost: (ev.RerollCostCurrencyType, ev.RerollCostAmount),
				setIsPassAndHealAllowed: ev.IsPassAndHealAllowed,
				setHealOnPassAmount: ev.HealOnPassAmount,
				setUpgradeMap: ev.AbilityUpgradeToInUseMap,
				setAbilityInUseToAscend: ev.AbilityInUseToAscendHandle,
				setAbilityToAscend: ev.AbilityToAscend,
				localizationRo: comps.localizationRo,
				worldEngineRo: comps.worldClient.GetWorldEngineRo(),
				worldStateRo: comps.worldStateRo,
				assetLibrary: comps.assetLibrary
			);
		}

		/// <summary>
		/// Handles close requests addressed to the local player only.
		/// </summary>
		private void HandleEventCloseUpgradeDraftScreen(EventCloseUpgradeDraftScreen ev, bool wasQueued, Components comps)
		{
			EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandle;
			if (localPlayerHandle.IsInvalid == true)
				return;

			if (localPlayerHandle != ev.SourceEntityHandle)
				return;

			UpgradeDraftScreenVisual visual = GetVisualSpecific();
			if (visual != null)
			{
				IsClosing = true;

				// While the outro video plays, only IsClosing is set; the visual is not hidden and
				// stays unlocked by this handler.
				if (visual.IsOutroVideoPlaying == true)
					return;

				// Tooltips are cleared and the visual is locked before its container is hidden, so
				// no input reaches cards that are going away.
				comps.events.AddEvent(EventUnhoverUI.Create());
				screenStateHelper.Lock(visual);
				visual.SetContainerActive(false, comps.events.GetEventDB());
			}
		}

		/// <summary>
		/// Sends the upgrade choice to the world by the upgrade's Guid and the ability in use it
		/// applies to, then raises the draft event, closes the screen and records the choice.
		/// </summary>
		private void OnAbilityUpgradeSelected(EntityHandle interactableHandle, AbilityUpgradeData abilityUpgradeData, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, Components comps)
		{
			OnUnhovered(comps);

			comps.worldClient.BufferWorldCommand(new WorldCommandAbilityUpgradeDraftEnd(comps.networkRo.LocalEntityHandle, interactableHandle, abilityInUseHandle, abilityUpgradeData.Guid, false));
			comps.events.AddEvent(EventDraftUpgradeAbility.Create(comps.networkRo.LocalEntityHandle, interactableHandle, abilityUpgradeData, abilityInUseHandle));
			comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));

			AnalyticsTrackAbilityUnlockUpgrade(abilityUpgradeData, comps);
		}

		/// <summary>
		/// Same sequence as an ability upgrade, keyed by the chosen status effect's Guid.
		/// </summary>
		private void OnStatusEffectPassiveSelected(EntityHandle interactableHandle, StatusEffectData statusEffectData, Components comps)
		{
			OnUnhovered(comps);

			comps.worldClient.BufferWorldCommand(new WorldCommandPassiveUpgradeDraftEnd(comps.networkRo.LocalEntityHandle, interactableHandle, statusEffectData.Guid));
			comps.events.AddEvent(EventDraftPassiveUpgrade.Create(comps.networkRo.LocalEntityHandle, interactableHandle, statusEffectData));
			comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));

			this.AnalyticsTrackAbilityUnlockPassive(statusEffectData, comps);
		}

		/// <summary>
		/// Picks a slot for a newly unlocked ability. With allowed slots and a free one among them
		/// the draft finishes at once. With allowed slots all taken, the screen closes, the swap
		/// screen opens, and the choice stays pending for HandleEventAbilitySelectedInAbilityBar.
		/// With no allowed slots the pending state is cleared and no command is sent.
		/// </summary>
		private void OnAbilitySelected(EntityHandle interactableHandle, AbilityData abilityData, bool allowBypass, Components comps)
		{
			OnUnhovered(comps);

			allowBypass = false; // currently disallow bypass on all locations

			pendingChooseAbilityInteractable = interactableHandle;
			chosenAbilityForDraft = abilityData;

			// Allowed indices are BypassList when allowBypass is true; otherwise the ability draft
			// database gives the indices allowed for this player, interactable and ability.
			var allowedLocationIndices = allowBypass ? (BypassList) : comps.abilityDraftDbRo.GetAllowedLocationIndicesForAbilityUnlockDraft(comps.networkRo.LocalEntityHandleInWorld, interactableHandle, chosenAbilityForDraft.Guid);

			if (allowedLocationIndices.Count > 0)
			{
				// A result of -1 means none of the allowed indices is free for the local player.
				int targetSlotIndex = AbilityDBHelper.FindFreeLocationIndex(comps.networkRo.LocalEntityHandleInWorld, allowedLocationIndices, comps.abilityDbRo);
				if (targetSlotIndex != -1)
				{
					this.FinishAbilityDraft(comps, interactableHandle, chosenAbilityForDraft, targetSlotIndex, allowBypass);
				}
				else
				{
					comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandleInWorld));
					comps.events.AddEvent(EventOpenSwapScreen.Create(comps.networkRo.LocalEntityHandleInWorld, chosenAbilityForDraft));
				}
			}
			else
			{
				this.pendingChooseAbilityInteractable = EntityHandle.InvalidEntity;
				this.chosenAbilityForDraft = null;
			}
		}

		/// <summary>
		/// Completes a pending ability unlock after a swap: when the slot picked on the ability bar
		/// is one of the allowed indices, the swap screen closes and the draft finishes in that
		/// slot.
		/// </summary>
		private void HandleEventAbilitySelectedInAbilityBar(EventAbilitySlotSelected ev, bool wasQueued, Components comps)
		{
			if (this.chosenAbilityForDraft != null)
			{
				// The allowed indices are fetched again here rather than kept from
				// OnAbilitySelected.
				var params_ = comps.abilityDraftDbRo.GetAllowedLocationIndicesForAbilityUnlockDraft(comps.networkRo.LocalEntityHandleInWorld, this.pendingChooseAbilityInteractable, this.chosenAbilityForDraft.Guid);
				int lastSwappedIndex = ev.AbilityLocationIndex;
				// A slot outside the allowed indices does nothing; the choice stays pending so the
				// player can pick another slot.
				if (params_.Contains(lastSwappedIndex))
				{
					comps.events.AddEvent(EventCloseSwapScreen.Create(comps.networkRo.LocalEntityHandleInWorld, false));
					this.FinishAbilityDraft(comps, this.pendingChooseAbilityInteractable, this.chosenAbilityForDraft, lastSwappedIndex, false);
				}

			}
		}

		/// <summary>
		/// Refreshes the item cards after a world-state item-draft change for the local player and
		/// unlocks the visual, which is what frees the screen after an item pick.
		/// </summary>
		private void HandleEventOnItemDraftUpdated(EventOnItemDraftUpdated ev, bool wasQueued, Components comps)
		{
			UpgradeDraftScreenVisual visual = GetVisualSpecific();
			if (visual == null)
				return;

			if (ev.WorldStateChange.PlayerUnitHandle != comps.networkRo.LocalEntityHandleInWorld)
				return;

			visual.UpdatePurchasedState(comps.networkRo.LocalEntityHandleInWorld, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);

			// The purchase sound plays only when the change came from a purchase, but the visual
			// is unlocked on any update for the local player.
			if (ev.WorldStateChange.IsUpdateFromPurchase == true)
				comps.events.AddEvent(EventPlaySound.Create(visual.OnPurchaseAudio));

			screenStateHelper.Unlock(visual);
		}

		/// <summary>
		/// The cheat path sends a cheat unlock command with no interactable and raises no draft
		/// event; the normal path sends the unlock command and raises the draft event. Both close
		/// the screen, clear the pending choice and record analytics.
		/// </summary>
		private void FinishAbilityDraft(Components comps, EntityHandle interactableHandle, AbilityData abilityData, int slotIndex, bool isForCheat)
		{
			if (isForCheat)
			{
				comps.worldClient.BufferWorldCommand(WorldCommandAbilityUnlockForRunDraftEnd.CreateForCheat(comps.networkRo.LocalEntityHandle, abilityData.Guid, slotIndex));
			}
			else
			{
				comps.worldClient.BufferWorldCommand(new WorldCommandAbilityUnlockForRunDraftEnd(comps.networkRo.LocalEntityHandle, interactableHandle, abilityData.Guid, slotIndex));
				comps.events.AddEvent(EventDraftAbilityUnlockForRun.Create(comps.networkRo.LocalEntityHandle, interactableHandle, abilityData, slotIndex));
			}

			comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));
			pendingChooseAbilityInteractable = EntityHandle.InvalidEntity;
			chosenAbilityForDraft = null;

			AnalyticsTrackAbilityUnlockForRun(abilityData, comps);
		}

		/// <summary>
		/// Clears any open tooltip; every selection handler calls this first.
		/// </summary>
		private void OnUnhovered(Components comps)
		{
			comps.events.AddEvent(EventUnhoverUI.Create());
		}

		/// <summary>
		/// Buffers the item draft when the helper allows it. The screen is not closed here; it
		/// stays locked until HandleEventOnItemDraftUpdated unlocks it.
		/// </summary>
		private void OnItemSelected(EntityHandle draftContextHandle, EntityHandle itemHandle, Components comps)
		{
			OnUnhovered(comps);

			if (ItemDraftHelper.CanDraftItem(comps.networkRo.LocalEntityHandle, draftContextHandle, itemHandle, comps.worldStateRo, comps.assetLibrary))
			{
				comps.worldClient.BufferWorldCommand(new WorldCommandItemDraftEnd(comps.networkRo.LocalEntityHandle, draftContextHandle, itemHandle));
				comps.events.AddEvent(EventDraftItem.Create(comps.networkRo.LocalEntityHandle, draftContextHandle, itemHandle));

				this.AnalyticsTrackItemDraft(itemHandle, comps);
			}
			else
			{
				UpgradeDraftScreenVisual visual = GetVisualSpecific();
				if (visual != null)
					screenStateHelper.Unlock(visual);
			}
		}

		/// <summary>
		/// Same sequence as an ability upgrade, keyed by the ascended ability's Guid and the
		/// ability in use being ascended.
		/// </summary>
		private void OnAbilityAscensionSelected(EntityHandle interactableHandle, AbilityData ascendedAbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, Components comps)
		{
			OnUnhovered(comps);

			comps.worldClient.BufferWorldCommand(new WorldCommandAbilityAscensionDraftEnd(comps.networkRo.LocalEntityHandle, interactableHandle, ascendedAbilityData.Guid, abilityInUseHandle));
			comps.events.AddEvent(EventDraftAscendAbility.Create(comps.networkRo.LocalEntityHandle, interactableHandle, ascendedAbilityData, abilityInUseHandle));
			comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));

			AnalyticsTrackAbilityAscension(ascendedAbilityData, comps);
		}

		/// <summary>
		/// Hovers are ignored until the visual reports that the draft has finished opening.
		/// </summary>
		private void OnCardHovered(CardUI card, bool isRightmostCard, Components comps)
		{
			var visual = GetVisualSpecific();
			if(visual == null || !visual.IsDraftDoneOpening)
				return;
			
			if (visual != null)
				comps.events.AddEvent(EventPlaySound.Create(visual.OnCardHoverAudio));

			// A card may produce no hover event; then no tooltip is shown, but an equipment card
			// still raises the vestige hover below.
			var cardHoverEvent = card.CreateHelperHoverEvent(comps.networkRo.LocalEntityHandleInWorld, comps.statusEffectDbRo);
			if (cardHoverEvent != null)
			{
				// On the rightmost card the tooltip anchors LeftTop and the default and flipped
				// positions are swapped so it opens on the other side of the card.
				if (isRightmostCard == true)
				{
					cardHoverEvent.Anchor = TooltipAnchor.LeftTop;
					(cardHoverEvent.TooltipPositionFlipped, cardHoverEvent.TooltipPositionDefault) = (cardHoverEvent.TooltipPositionDefault, cardHoverEvent.TooltipPositionFlipped);
				}
				comps.events.AddEvent(cardHoverEvent);
			}

			if (card.ItemData is EquipmentData equipmentData)
			{
				comps.events.AddEvent(EventHoverVestigeCard.Create(equipmentData));
			}
		}

		/// <summary>
		/// Leaving only requests a close; no world command is sent.
		/// </summary>
		private void OnLeaveSelected(Components comps)
		{
			comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));
		}

		/// <summary>
		/// Rerolls the current offer by draftMode. Each branch checks with its helper first; when
		/// allowed it closes the screen, buffers the matching reroll command and, except for
		/// passives, records analytics with no selected option. When the check fails nothing
		/// happens, and the visual was not locked for a reroll.
		/// </summary>
		private void OnRerollSelected(EntityHandle interactableHandle, EntityHandle draftContextHandle, Components comps)
		{
			EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandle;

			switch (draftMode)
			{
				case UpgradeDraftScreenVisual.DraftMode.AbilityUpgrade:
				{
					if (AbilityDraftHelper.CanRerollAbilityUpgradeDraft(localPlayerHandle, interactableHandle, comps.abilityDraftDbRo,
						comps.worldGenerationDbRo, comps.inventoryDbRo, comps.assetLibrary) == true)
					{
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
						comps.worldClient.BufferWorldCommand(new WorldCommandRerollAbilityUpgradeDraft(localPlayerHandle, interactableHandle));

						// A null upgrade records the offered options with no selectedOption, which
						// marks the record as a reroll.
						this.AnalyticsTrackAbilityUnlockUpgrade(null, comps);
					}
					break;
				}

				case UpgradeDraftScreenVisual.DraftMode.Ability:
				{
					if (AbilityDraftHelper.CanRerollAbilityUnlockDraft(localPlayerHandle, interactableHandle, comps.abilityDraftDbRo,
						comps.worldGenerationDbRo, comps.inventoryDbRo, comps.assetLibrary) == true)
					{
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
						comps.worldClient.BufferWorldCommand(new WorldCommandRerollAbilityUnlockForRunDraft(localPlayerHandle, interactableHandle));

						this.AnalyticsTrackAbilityUnlockForRun(null, comps);
					}
					break;
				}

				case UpgradeDraftScreenVisual.DraftMode.Item:
				{
					if (ItemDraftHelper.CanReroll(localPlayerHandle, draftContextHandle,
						comps.worldStateRo, comps.assetLibrary) == true)
					{
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
						comps.worldClient.BufferWorldCommand(new WorldCommandRerollItemDraft(localPlayerHandle, draftContextHandle));

						// An invalid item handle skips the selected-option lookup in
						// AnalyticsTrackItemDraft.
						this.AnalyticsTrackItemDraft(EntityHandle.InvalidEntity, comps);
					}
					break;
				}

				case UpgradeDraftScreenVisual.DraftMode.AbilityAscension:
				{
					if (AbilityAscensionDraftHelper.CanRerollAbilityAscensionDraft(localPlayerHandle, interactableHandle, comps.abilityAscensionDraftDbRo, comps.abilityDbRo,
						comps.worldGenerationDbRo, comps.inventoryDbRo, comps.assetLibrary) == true)
					{
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
						comps.worldClient.BufferWorldCommand(new WorldCommandRerollAbilityAscensionDraft(localPlayerHandle, interactableHandle));

						this.AnalyticsTrackAbilityAscension(null, comps);
					}
					break;
				}
				
				case UpgradeDraftScreenVisual.DraftMode.StatusEffectPassive:
				{
					if (StatusEffectHelper.CanRerollPassiveDraft(localPlayerHandle, interactableHandle, comps.abilityDraftDbRo,
						comps.worldGenerationDbRo, comps.inventoryDbRo, comps.assetLibrary) == true)
					{
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
						comps.worldClient.BufferWorldCommand(new WorldCommandRerollPassiveDraft(localPlayerHandle, interactableHandle));
					}
					break;
				}
				
				// The cheat mode has no reroll; the request is only logged.
				case UpgradeDraftScreenVisual.DraftMode.AbilityCheat:
				{
					Log.Warning(LogGroups.Gameplay,
						$"Reroll somehow triggered in UI for unsupported draft type: {Enum.GetName(typeof(UpgradeDraftScreenVisual.DraftMode), draftMode)}");
					break;
				}
			}
		}

		/// <summary>
		/// Pass-and-heal exists only for passive drafts: it buffers the pass command, raises the
		/// pass-and-heal event and closes the screen. Any other mode is logged and ignored.
		/// </summary>
		private void OnPassAndHealSelected(EntityHandle interactableHandle, EntityHandle draftContextHandle, Components comps)
		{
			EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandle;

			switch (draftMode)
			{
				case UpgradeDraftScreenVisual.DraftMode.StatusEffectPassive:
				{
					if (StatusEffectHelper.CanPassAndHealFromPassiveDraft(localPlayerHandle, interactableHandle, comps.abilityDraftDbRo, comps.assetLibrary) == true)
					{
						comps.worldClient.BufferWorldCommand(new WorldCommandPassAndHealFromPassiveDraft(localPlayerHandle, interactableHandle));
						comps.events.AddEvent(EventDraftPassivePassedAndPlayerHealed.Create(comps.networkRo.LocalEntityHandle, interactableHandle));
						comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
					}
					break;
				}
				
				default:
				{
					Log.Warning(LogGroups.Gameplay,
						$"Pass somehow triggered in UI for unsupported draft type: {Enum.GetName(typeof(UpgradeDraftScreenVisual.DraftMode), draftMode)}");
					break;
				}
			}
		}

		/// <summary>
		/// Records the first three item offers from the visual, with ranked flag, difficulty tier,
		/// run type and character class. Example: with two offers option3 is null. Skipped when
		/// there is no visual or no item entry list.
		/// </summary>
		private void AnalyticsTrackItemDraft(EntityHandle itemHandle, Components comps)
		{
			var visual = GetVisualSpecific();
			if ( visual != null && visual.ItemDraftEntries != null )
			{
				comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out string characterClassId, expectToFind: true);

				var data = new AnalyticsEvent.ItemDraftForRunEvent
				{
					isRanked = comps.worldGenerationDbRo.GetIsRankedRun(),
					difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldGenerationDbRo.GetRunDifficultyLevel()),
					runType = WorldGenerationHelper.GetRunType(comps.worldGenerationDbRo).ToString(),
					characterClassGuid = characterClassId,
					option1 = visual.ItemDraftEntries.Count > 0 ? visual.ItemDraftEntries[0].ItemData.Guid : null,
					option2 = visual.ItemDraftEntries.Count > 1 ? visual.ItemDraftEntries[1].ItemData.Guid : null,
					option3 = visual.ItemDraftEntries.Count > 2 ? visual.ItemDraftEntries[2].ItemData.Guid : null
				};
				// The selected option is filled and logged only when a valid item handle resolves
				// to item data; rerolls pass an invalid handle.
				if (itemHandle != EntityHandle.InvalidEntity && InventoryDBHelper.TryGetItemData(itemHandle, comps.worldStateRo, comps.assetLibrary, out var itemData, expectToFind: true))
				{
					data.selectedOption = itemData.Guid;
					Log.Info(LogGroups.Gameflow, $"Item draft {itemData.Guid}", LogOptions.Summary);
				}
				Analytics.Track(data, comps.analyticsIdentity);
			}
		}

		/// <summary>
		/// Options come from each offered upgrade's status effect Guid; a null upgrade, as sent by
		/// a reroll, leaves selectedOption unset.
		/// </summary>
		private void AnalyticsTrackAbilityUnlockUpgrade(AbilityUpgradeData abilityUpgradeData, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null && visual.AbilityUpgradeDatas != null)
			{
				comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out string characterClassId, expectToFind: true);

				var data = new AnalyticsEvent.AbilityUnlockUpgradeEvent
				{
					isRanked = comps.worldGenerationDbRo.GetIsRankedRun(),
					difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldGenerationDbRo.GetRunDifficultyLevel()),
					runType = WorldGenerationHelper.GetRunType(comps.worldGenerationDbRo).ToString(),
					characterClassGuid = characterClassId,
					option1 = visual.AbilityUpgradeDatas.Count > 0 ? visual.AbilityUpgradeDatas[0].StatusEffect.Guid : null,
					option2 = visual.AbilityUpgradeDatas.Count > 1 ? visual.AbilityUpgradeDatas[1].StatusEffect.Guid : null,
					option3 = visual.AbilityUpgradeDatas.Count > 2 ? visual.AbilityUpgradeDatas[2].StatusEffect.Guid : null
				};
				if (abilityUpgradeData != null)
				{
					data.selectedOption = abilityUpgradeData.StatusEffect.Guid;
					Log.Info(LogGroups.Gameflow, $"Ability unlock upgrade {abilityUpgradeData.StatusEffect.Guid}", LogOptions.Summary);
				}
				Analytics.Track(data, comps.analyticsIdentity);
			}
		}

		/// <summary>
		/// Unlike the other trackers, the selected option is always read from statusEffectData, so
		/// it needs a non-null argument; the only caller passes the chosen passive.
		/// </summary>
		private void AnalyticsTrackAbilityUnlockPassive(StatusEffectData statusEffectData, Components comps)
		{
			var visual = GetVisualSpecific();
			if(visual != null && visual.PassiveStatusEffects != null)
			{
				comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out string characterClassId, expectToFind: true);

				var data = new AnalyticsEvent.AbilityUnlockPassiveEvent
				{
					isRanked = comps.worldGenerationDbRo.GetIsRankedRun(),
					difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldGenerationDbRo.GetRunDifficultyLevel()),
					runType = WorldGenerationHelper.GetRunType(comps.worldGenerationDbRo).ToString(),
					characterClassGuid = characterClassId,
					option1 = visual.PassiveStatusEffects.Count > 0 ? visual.PassiveStatusEffects[0].Guid : null,
					option2 = visual.PassiveStatusEffects.Count > 1 ? visual.PassiveStatusEffects[1].Guid : null,
					option3 = visual.PassiveStatusEffects.Count > 2 ? visual.PassiveStatusEffects[2].Guid : null,
					selectedOption = statusEffectData.Guid
				};

				Analytics.Track(data, comps.analyticsIdentity);
				Log.Info(LogGroups.Gameflow, $"Unlock passive {statusEffectData.Guid}", LogOptions.Summary);
			}
		}

		/// <summary>
		/// Options are the first three offered abilities; a null ability, as sent by a reroll,
		/// leaves selectedOption unset.
		/// </summary>
		private void AnalyticsTrackAbilityUnlockForRun(AbilityData abilityData, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null && visual.AbilityDatas != null)
			{
				comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out string characterClassId, expectToFind: true);

				var data = new AnalyticsEvent.AbilityUnlockForRunEvent
				{
					isRanked = comps.worldGenerationDbRo.GetIsRankedRun(),
					difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldGenerationDbRo.GetRunDifficultyLevel()),
					runType = WorldGenerationHelper.GetRunType(comps.worldGenerationDbRo).ToString(),
					characterClassGuid = characterClassId,
					option1 = visual.AbilityDatas.Count > 0 ? visual.AbilityDatas[0].Guid : null,
					option2 = visual.AbilityDatas.Count > 1 ? visual.AbilityDatas[1].Guid : null,
					option3 = visual.AbilityDatas.Count > 2 ? visual.AbilityDatas[2].Guid : null
				};
				if (abilityData != null)
				{
					data.selectedOption = abilityData.Guid;
					Log.Info(LogGroups.Gameflow, $"Ability unlock {abilityData.Guid}", LogOptions.Summary);
				}
				Analytics.Track(data, comps.analyticsIdentity);
			}
		}

		/// <summary>
		/// Takes its options from the visual's AbilityDatas list as the unlock tracker does, but
		/// records an ascension event; null means a reroll.
		/// </summary>
		private void AnalyticsTrackAbilityAscension(AbilityData abilityData, Components comps)
		{
			var visual = GetVisualSpecific();
			if (visual != null && visual.AbilityDatas != null)
			{
				comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(comps.networkRo.LocalEntityHandleInWorld, out string characterClassId, expectToFind: true);

				var data = new AnalyticsEvent.AbilityAscensionEvent
				{
					isRanked = comps.worldGenerationDbRo.GetIsRankedRun(),
					difficultyTier = DifficultyHelper.GetTierLevel(comps.assetLibrary.GetOrLoadGlobalGameData(), comps.worldGenerationDbRo.GetRunDifficultyLevel()),
					runType = WorldGenerationHelper.GetRunType(comps.worldGenerationDbRo).ToString(),
					characterClassGuid = characterClassId,
					option1 = visual.AbilityDatas.Count > 0 ? visual.AbilityDatas[0].Guid : null,
					option2 = visual.AbilityDatas.Count > 1 ? visual.AbilityDatas[1].Guid : null,
					option3 = visual.AbilityDatas.Count > 2 ? visual.AbilityDatas[2].Guid : null
				};
				if (abilityData != null)
				{
					data.selectedOption = abilityData.Guid;
					Log.Info(LogGroups.Gameflow, $"Ability ascension {abilityData.Guid}", LogOptions.Summary);
				}
				Analytics.Track(data, comps.analyticsIdentity);
			}
		}
	}
}
