/*
 * Drives the local player's stat details panel from the predicted world state. Open and close
 * events show or hide the visual and add or remove a gamepad UI layer. Visual callbacks become
 * close, hover and unhover events through AddCallback. Each update hashes the local entity's stat
 * list, and only when the hash changes does it rebuild the entries with their functional values
 * and pass them to the visual.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LogType = LansaLix.Logging.LogType;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
	[ScreenName(LansaLix.ScreenName.StatDetails)]
	public class StatDetailsScreen : BaseScreen<StatDetailsScreenVisual, StatDetailsScreen.Components>
	{
		public sealed class Components : BaseScreen<StatDetailsScreenVisual, Components>.Components
		{
			public LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo;

			public ClientAssetDB clientAssetDb;

			public AssetLibrary assetLibrary;

			public override void InitInternal(ClientApplicationState appState, LansaLix.GameState gameState)
			{
				LansaLix.Ares.WorldState.IReadonly predictedWorldStateRo = appState.WorldClient.GetPredictedWorldStateRo();
				unitCombatDbRo = predictedWorldStateRo.GetUnitCombatDBRo();
				clientAssetDb = appState.ClientAssetDB;
				assetLibrary = appState.AssetLibrary;
			}

			public override void DeinitInternal()
			{
				unitCombatDbRo = null;
			}
		}

		/// <summary>
		/// Hash of the last stat list sent to the visual. The value -1 makes the next update send
		/// the stats.
		/// </summary>
		private int lastHash = -1;

		protected override SystemId EventSystemId => SystemId.StatDetailsScreen;

		public override ScreenName GetScreenName()
		{
			return LansaLix.ScreenName.StatDetails;
		}

		public override string GetVisualResourceName()
		{
			return "StatDetailsScreenVisual";
		}

		public override bool DoesBlockInteractions()
		{
			return false;
		}

		protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
		{
			EventHandlers.Subscribe<EventOpenStatDetailsScreen>(comps.events, HandleEventOpenStatDetailsScreen, queueable: true, loggable: false, LansaLix.Logging.LogType.Debug);
			EventHandlers.Subscribe<EventCloseStatDetailsScreen>(comps.events, HandleEventCloseStatDetailsScreen, queueable: true, loggable: false, LansaLix.Logging.LogType.Debug);
			screenStateHelper.SetMustClose();
		}

		protected override void OnRegisterVisual(StatDetailsScreenVisual visual, Components comps)
		{
			// Resetting the hash makes the first update after a new visual is registered push the
			// stats into it.
			lastHash = -1;
			// Visual callbacks do not act directly. They queue work through AddCallback, and that
			// work later receives the components and adds the events.
			visual.OnXButtonClicked = delegate
			{
				AddCallback(delegate(Components c)
				{
					c.events.AddEvent(EventCloseStatDetailsScreen.Create());
				});
			};
			visual.OnStatHovered = delegate(string guid, Vector3 pos)
			{
				AddCallback(delegate(Components b)
				{
					// Hovering a guid that has no StatData in the asset library adds no event. The
					// same position is passed for both position arguments.
					if (b.assetLibrary.TryGetData<StatData>(guid, out var data))
					{
						b.events.AddEvent(EventHoverUI.Create(b.networkRo.LocalEntityHandleInWorld, data, pos, pos, TooltipAnchor.RightCenter));
					}
				});
			};
			visual.OnStatUnhovered = delegate
			{
				AddCallback(delegate(Components c)
				{
					c.events.AddEvent(EventUnhoverUI.Create());
				});
			};
			visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.unitCombatDbRo, comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
		}

		protected override void UpdateInternalWithVisual(StatDetailsScreenVisual visual, Components comps)
		{
			// The rest of the update is skipped when the standard update returns false.
			if (!StandardUpdateWithVisual(visual, comps))
			{
				return;
			}
			if (comps.unitCombatDbRo.TryGetStatsRo(comps.networkRo.LocalEntityHandleInWorld, out var statEntryListStateRo))
			{
				// The hash is computed over the stat entry list state only. When it equals
				// lastHash, the visual keeps its current stats.
				VerifyHash verifyHash = new VerifyHash(null, null);
				verifyHash.Advance(statEntryListStateRo, "UpdateInternalWithVisual", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Screens\\StatDetailsScreen\\StatDetailsScreen.cs", 71);
				int hash = verifyHash.hash;
				if (lastHash != hash)
				{
					lastHash = hash;
					// The pooled list lasts only for the using block. It is filled with new
					// entries carrying each stat's guid and flags together with the functional
					// stat value read for the local entity.
					using (GenericPools.GetList<StatEntryState>(out var result))
					{
						foreach (StatEntryState.IReadonly statEntriesEnumerableRo in statEntryListStateRo.GetStatEntriesEnumerableRo())
						{
							int functionalStat = comps.unitCombatDbRo.GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, statEntriesEnumerableRo.StatDataGuid);
							result.Add(new StatEntryState(statEntriesEnumerableRo.StatDataGuid, functionalStat, statEntriesEnumerableRo.IsPrimaryAttribute, statEntriesEnumerableRo.IsFixedAttribute));
						}
						visual.SetStats(result);
					}
				}
			}
		}

		private void HandleEventOpenStatDetailsScreen(EventOpenStatDetailsScreen ev, bool wasQueued, Components comps)
		{
			StatDetailsScreenVisual visualSpecific = GetVisualSpecific();
			if (visualSpecific != null)
			{
				visualSpecific.SetVisible(isVisible: true);
				if (comps.input.IsUsingGamepad)
				{
					visualSpecific.HoverFirstStat();
				}
			}
			// The layer event is added even when no visual exists, just as the close handler
			// always removes a layer.
			comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
		}

		private void HandleEventCloseStatDetailsScreen(EventCloseStatDetailsScreen ev, bool wasQueued, Components comps)
		{
			StatDetailsScreenVisual visualSpecific = GetVisualSpecific();
			if (visualSpecific != null)
			{
				visualSpecific.SetVisible(isVisible: false);
			}
			comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
		}
	}
}
