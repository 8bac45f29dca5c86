/*
 * Turns reward, purchase and currency events into unlock notifications that are queued on this
 * screen's visual. InitializeInternal subscribes the handlers, and UpdateInternalWithVisual
 * dispatches pending events to them with the shared Components. Each reward handler looks up the
 * visual and drops the event if none is registered. It then resolves the event's data id through
 * the asset library, builds an UnlockNotificationInfo for the local player and queues it. Stage
 * changes and game-state-transition loading fades stop and restart the visual's notification
 * coroutines, and the visual's sound and confirm-button requests are turned back into events
 * through AddCallback.
 */
using System;
using LansaLix;
using FMODUnity;
using QFSW.QC;

namespace LansaLix
{
    [ScreenName(ScreenName.UnlockNotification)]
    public sealed class UnlockNotificationScreen : BaseScreen<UnlockNotificationScreenVisual, UnlockNotificationScreen.Components>
    {
        /// <summary>
        /// Per-screen state handed to every handler. It holds the asset lookups copied from
        /// application state, while events and networkRo are used here but come from the base
        /// Components.
        /// </summary>
        public sealed class Components : BaseScreen<UnlockNotificationScreenVisual, UnlockNotificationScreen.Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;

            /// <summary>
            /// The handlers resolve every notification through assetLibrary, so this copy must
            /// happen before any reward event is handled.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
            }
        }

        protected override SystemId EventSystemId => SystemId.UnlockNotificationScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.UnlockNotification;
        }

        public override string GetVisualResourceName()
        {
            return "UnlockNotificationScreenVisual";
        }

        /// <summary>
        /// Returns false while no visual is registered, so interactions are blocked only while the
        /// visual reports its blocking image active.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            return visual != null && visual.IsBlockingImageActive();
        }

        /// <summary>
        /// Subscribing does not run anything by itself; the handlers fire only when
        /// UpdateInternalWithVisual calls HandleEvents, which also supplies the comps argument.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventLoadingFadeOutStart>(comps.events, HandleEventLoadingFadeOutStart);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventLoadingFadeOutComplete>(comps.events, HandleEventLoadingFadeOutComplete);
            // When a game state transition occurs cancel any queued notifications
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventOnStageChanged>(comps.events, HandleEventOnStageChanged);

            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventNotifyObtainedCosmeticDatas>(comps.events, HandleEventNotifyRedeemCosmeticDatas);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventGrantSeasonReward>(comps.events, HandleEventGrantSeasonReward);

            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventObtainPremiumCurrency>(comps.events, HandleEventObtainPremiumCurrency);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventSpecialRewardGranted>(comps.events, HandleEventSpecialRewardGranted);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventNotifyObtainedPremiumPass>(comps.events, HandleEventNotifyObtainedPremiumPass);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventOnUnitGainedCurrency>(comps.events, HandleEventOnUnitGainedCurrency);
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventNotifyObtainedSupporterPack>(comps.events, HandleEventNotifyObtainedSupporterPack);
        }

        /// <summary>
        /// The callbacks are assigned before visual.Initialize, so they are already set if the
        /// visual raises them during its own setup.
        /// </summary>
        protected override void OnRegisterVisual(UnlockNotificationScreenVisual visual, Components comps)
        {
            // The visual never touches the event queue itself: AddCallback supplies a Components
            // instance, and the sound request is added to its events as an EventPlaySound.
            visual.OnRequestSoundEffectPlay = delegate(EventReference sfx)
            {
                this.AddCallback(delegate(Components callbackComps)
                {
                    callbackComps.events.AddEvent(LansaLix.EcsEventSystem.EventPlaySound.Create(sfx));
                });
            };
            // true pushes a gamepad UI layer tagged with this screen's name, and false removes a
            // layer; the early return keeps an activation from also emitting a removal.
            visual.OnConfirmButtonActivated = delegate(bool activated)
            {
                this.AddCallback(delegate(Components callbackComps)
                {
                    if (activated)
                    {
                        callbackComps.events.AddEvent(LansaLix.EcsEventSystem.EventGamepadUILayerAdded.Create(GetScreenName()));
                        return;
                    }
                    callbackComps.events.AddEvent(LansaLix.EcsEventSystem.EventGamepadUILayerRemoved.Create());
                });
            };
            // The visual receives the client asset DB and the event DB from the same Components
            // the handlers use.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
        }

        protected override void UpdateInternalWithVisual(UnlockNotificationScreenVisual visual, Components comps)
        {
            EventHandlers.HandleEvents(comps.events, comps);
        }

        /// <summary>
        /// Stops the visual's coroutines on any stage change, without the tag check that the
        /// loading-fade handlers apply.
        /// </summary>
        private void HandleEventOnStageChanged(LansaLix.EcsEventSystem.EventOnStageChanged ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.StopNotificationCoroutines();
            }
        }

        /// <summary>
        /// Only fades tagged GameStateTransition pause notifications; other loading fades leave the
        /// coroutines running.
        /// </summary>
        private void HandleEventLoadingFadeOutStart(LansaLix.EcsEventSystem.EventLoadingFadeOutStart ev, bool wasQueued, Components comps)
        {
            if (ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition) == false)
                return;

            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.StopNotificationCoroutines();
            }
        }

        /// <summary>
        /// Pairs with the fade-start handler: a transition fade stops the coroutines at its start
        /// and restarts them here, so queued notifications resume after the fade.
        /// </summary>
        private void HandleEventLoadingFadeOutComplete(LansaLix.EcsEventSystem.EventLoadingFadeOutComplete ev, bool wasQueued, Components comps)
        {
            if (ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition) == false)
                return;

            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.StartNotificationCoroutines();
            }
        }

        /// <summary>
        /// Each id is tried first as a single CosmeticData and then as a CosmeticBundleData, and
        /// ids that resolve as neither are skipped. A disallowed cosmetic skips only that id and
        /// continues the loop, while bundles bypass IsCosmeticNotificationAllowed. Unlike the
        /// season and special reward handlers, this one does not compare a player handle. An empty
        /// id list queues nothing.
        /// </summary>
        private void HandleEventNotifyRedeemCosmeticDatas(LansaLix.EcsEventSystem.EventNotifyObtainedCosmeticDatas ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }
            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            foreach (string cosmeticDataGuid in ev.cosmeticDataIds)
            {
                if (comps.assetLibrary.TryGetData<Ares.SharedSOs.CosmeticData>(cosmeticDataGuid, out var cosmeticData))
                {
                    if (visual.IsCosmeticNotificationAllowed(cosmeticData) == false)
                        continue;

                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticUnlock(cosmeticData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
                // might be a bundle
                else if (comps.assetLibrary.TryGetData<Ares.SharedSOs.CosmeticBundleData>(cosmeticDataGuid, out var bundleData))   
                {
                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticBundleUnlock(bundleData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
            }
        }

        /// <summary>
        /// Season rewards are filtered twice before lookup: by the world-state change's suppress
        /// flag and by whether it targets the local player.
        /// </summary>
        private void HandleEventGrantSeasonReward(LansaLix.EcsEventSystem.EventGrantSeasonReward ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            Ares.WorldStateChangeGrantSeasonReward wsc = ev.WorldStateChange;

            if (wsc.SuppressUiNotification)
                return;

            if (wsc.PlayerUnitHandle != localPlayerHandle)
                return;

            // At most one notification is queued per reward, chosen in the order cosmetic, then
            // bundle, then equipment. A disallowed cosmetic returns without falling back to the
            // other kinds. A reward whose data has none of the three, or whose guid does not
            // resolve, queues nothing.
            if (comps.assetLibrary.TryGetData<Ares.SharedSOs.SeasonRewardData>(wsc.SeasonRewardDataGuid, out var seasonRewardData))
            {
                if (seasonRewardData.CosmeticData != null)
                {
                    if (visual.IsCosmeticNotificationAllowed(seasonRewardData.CosmeticData) == false)
                        return;

                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticUnlock(seasonRewardData.CosmeticData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
                else if (seasonRewardData.CosmeticBundleData != null)
                {
                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticBundleUnlock(seasonRewardData.CosmeticBundleData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
                else if (seasonRewardData.EquipmentData != null)
                {
                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForEquipmentUnlock(seasonRewardData.EquipmentData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
            }
        }

        /// <summary>
        /// Unlike the Trinket handler, this one has no player or amount check, so the event's count
        /// is passed straight through, zero included.
        /// </summary>
        private void HandleEventObtainPremiumCurrency(LansaLix.EcsEventSystem.EventObtainPremiumCurrency ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            int amountObtained = ev.NumObtainedPremiumCurrency;
            UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCurrencyUnlock(amountObtained, Ares.CurrencyType.PremiumCurrency, localPlayerHandle);
            visual.QueueNotification(notification);
        }

        /// <summary>
        /// Rejects rewards granted to another player before any asset lookup is made.
        /// </summary>
        private void HandleEventSpecialRewardGranted(LansaLix.EcsEventSystem.EventSpecialRewardGranted ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            Ares.WorldStateChangeSpecialRewardGranted rewardWorldState = ev.WorldStateChange;
            if (rewardWorldState.PlayerUnitHandle != localPlayerHandle)
                return;

            // DataEntry can either be cosmetic or a bundle for this one so check both
            if (comps.assetLibrary.TryGetData<Ares.SharedSOs.CosmeticData>(rewardWorldState.SpecialRewardDataGuid, out var cosmeticData))
            {
                if (visual.IsCosmeticNotificationAllowed(cosmeticData) == false)
                    return;

                UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticUnlock(cosmeticData, localPlayerHandle);
                // Special reward notifications are marked so they cannot be skipped, which sets
                // them apart from the otherwise identical cosmetic and bundle paths.
                notification.DisableNotificationSkip();
                visual.QueueNotification(notification);
            }
            else if (comps.assetLibrary.TryGetData<Ares.SharedSOs.CosmeticBundleData>(rewardWorldState.SpecialRewardDataGuid, out var bundleData))
            {
                UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCosmeticBundleUnlock(bundleData, localPlayerHandle);
                notification.DisableNotificationSkip();
                visual.QueueNotification(notification);
            }
        }

        /// <summary>
        /// A pass id that does not resolve to SeasonPremiumPassData queues nothing, and no player
        /// handle is compared here.
        /// </summary>
        private void HandleEventNotifyObtainedPremiumPass(LansaLix.EcsEventSystem.EventNotifyObtainedPremiumPass ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (comps.assetLibrary.TryGetData<Ares.SharedSOs.SeasonPremiumPassData>(ev.PremiumPassId, out var passData, true))
            {
                UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForSeasonPremiumPassUnlock(passData, localPlayerHandle);
                visual.QueueNotification(notification);
            }
        }

        /// <summary>
        /// Supporter pack ids are looked up as SeasonPremiumPassData, the same type as premium
        /// passes, but built with SetForSupporterPackUnlock. One notification is queued per id that
        /// resolves, and unresolved ids are skipped.
        /// </summary>
        private void HandleEventNotifyObtainedSupporterPack(LansaLix.EcsEventSystem.EventNotifyObtainedSupporterPack ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            foreach (string packId in ev.WorldStateChange.SupporterPackIds)
            {
                if (comps.assetLibrary.TryGetData<Ares.SharedSOs.SeasonPremiumPassData>(packId, out var packData, true))
                {
                    UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForSupporterPackUnlock(packData, localPlayerHandle);
                    visual.QueueNotification(notification);
                }
            }
        }

        /// <summary>
        /// Three filters apply in order: the change must target the local player's unit, be Trinket
        /// currency and have a positive amount.
        /// </summary>
        private void HandleEventOnUnitGainedCurrency(LansaLix.EcsEventSystem.EventOnUnitGainedCurrency ev, bool wasQueued, Components comps)
        {
            UnlockNotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            Ares.WorldStateChangeAddCurrencyToUnit currencyChange = ev.WorldStateChange;
            Ares.EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (currencyChange.UnitEntityHandle != localPlayerHandle)
                return;

            if (currencyChange.CurrencyType != Ares.CurrencyType.Trinket)
                return;

            // Only show a notification if currency was added
            if (0 < currencyChange.AmountAdded)
            {
                UnlockNotificationInfo notification = new UnlockNotificationInfo().SetForCurrencyUnlock(currencyChange.AmountAdded, Ares.CurrencyType.Trinket, localPlayerHandle);
                visual.QueueNotification(notification);
            }
        }
    }
}
