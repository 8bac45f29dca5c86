/*
 * Controls the code redeem screen. It opens and closes the screen in response to its own open and
 * close events, and turns a code submitted in the visual into a promo code claim on the store
 * service. The claim runs behind a spinner wait that the response releases; the result then
 * decides which refresh events, dialogs and close event to queue. Work from the visual and from
 * the network response goes through AddCallback so that it runs with the screen's components.
 */
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    /// <summary>
    /// The screen for when you want to enter a code to redeem it
    /// </summary>
    [ScreenName(ScreenName.CodeRedeem)]
    public sealed class CodeRedeemScreen : BaseScreen<CodeRedeemScreenVisual, CodeRedeemScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.CodeRedeemScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.CodeRedeem;
        }

        public override string GetVisualResourceName()
        {
            return CodeRedeemScreenVisual.ResourceName;
        }

        /// <summary>
        /// Inputs are consumed for as long as the screen is open.
        /// </summary>
        public override bool IsConsumingInputs()
        {
            return IsOpen();
        }

        protected override bool UseStandardUpdateWithVisual => true;

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenCodeRedeemScreen>(comps.events, HandleEventOpenCodeRedeemScreen);
            EventHandlers.Subscribe<EventCloseCodeRedeemScreen>(comps.events, HandleEventCloseCodeRedeemScreen);
        }

        public sealed class Components : BaseScreen<CodeRedeemScreenVisual, Components>.Components
        {
            public IPlayerAccountSystemState playerAccount;
            public NetworkSystem.State network;
            public WorldClient worldClient;

            /// <summary>
            /// Takes the player account, network state and world client from the application state
            /// for use in the redeem callbacks.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                playerAccount = appState.PlayerAccount;
                network = appState.Network;
                worldClient = appState.WorldClient;
            }
        }

        protected override void OnRegisterVisual(CodeRedeemScreenVisual visual, Components comps)
        {
            visual.OnXButtonSelected = () =>
            {
                AddCallback((Components c) =>
                {
                    c.events.AddEvent(EventCloseCodeRedeemScreen.Create());
                });
            };
            visual.OnRedeemCodeSubmitted = (string promoCode) =>
            {
                AddCallback((Components c) =>
                {
                    // The EventWaitLabelDone queued in the response callback below releases this
                    // wait.
                    c.screens.LoadingWaits.AddWait(new WaitForLabelDone(WaitForLabelDone.Label.CodeRedeemComplete, 40f, null, LoadingScreen.DisplayStyle.Spinner));
                    Log.Assert(LogGroups.Networking, c.network.StoreService != null, "StoreService is null from the perspective of the CodeRedeemScreen");
                    // The null-conditional chain sends no request when the store service or its
                    // default instance is missing.
                    c.network.StoreService?.GetDefaultOrNull(c.network)?.ClaimPromoCodeCampaignCode(new BackendStoreService.ClaimPromoCodeCampaignCodeRequestData()
                    {
                        playerId = c.playerAccount.PlayerId,
                        promoCodeCampaignCode = promoCode
                    }, (RequestResult result, PromoCodeCampaign promoCodeCampaign) => 
                    {
                        AddCallback((Components c) => 
                        {
                            c.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.CodeRedeemComplete));

                            // On success, cosmetic rewards make the server refresh owned cosmetics
                            // and announce the items, and premium currency triggers a currency
                            // refresh; either kind closes the screen. A campaign with neither kind
                            // counts as an invalid code and leaves the screen open under a dialog.
                            if (result.Success && promoCodeCampaign != null)
                            {
                                bool hadCosmeticsRewarded = promoCodeCampaign.rewardCosmeticItemIds.Length > 0;
                                bool hadPremiumCurrencyRewarded = promoCodeCampaign.rewardIapItemCodes.Length > 0;
                                bool hadRewards = hadCosmeticsRewarded || hadPremiumCurrencyRewarded;

                                if (hadCosmeticsRewarded)
                                {
                                    c.worldClient.SendMessageToServer(new ClientMessageRefreshCosmeticsOwned(c.playerAccount.PlayerId));
                                    c.events.AddEvent(EventNotifyObtainedCosmeticDatas.Create(promoCodeCampaign.rewardCosmeticItemIds));
                                }

                                if (hadPremiumCurrencyRewarded)
                                {
                                    c.events.AddEvent(EventRefreshPremiumCurrency.Create(false));
                                }

                                if (hadRewards)
                                {
                                    c.events.AddEvent(EventCloseCodeRedeemScreen.Create());
                                }
                                else
                                {
                                    c.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.HttpError_PromoCodeCampaignCodeInvalid)));
                                }
                            }
                            else
                            {
                                // On failure, shows the result's own error dialog when it carries
                                // an error key, otherwise the invalid code dialog, and closes the
                                // screen.
                                DialogType errorType = !string.IsNullOrEmpty(result.Error.ErrorKey) ? result.Error.ErrorDialog : DialogType.HttpError_PromoCodeCampaignCodeInvalid;
                                c.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(errorType)));
                                c.events.AddEvent(EventCloseCodeRedeemScreen.Create());
                            }
                        });
                    });
                });
            };
            visual.Initialize(comps.input);
        }

        private void HandleEventOpenCodeRedeemScreen(EventOpenCodeRedeemScreen ev, bool wasQueued, Components comps)
        {
            // Opening adds a gamepad UI layer and closing removes one, so these events must stay
            // paired.
            comps.events.AddEvent(EventScreenOpen.Create(GetScreenName()));
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        private void HandleEventCloseCodeRedeemScreen(EventCloseCodeRedeemScreen ev, bool wasQueued, Components comps)
        {
            comps.events.AddEvent(EventScreenClose.Create(GetScreenName()));
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }
    }
}
