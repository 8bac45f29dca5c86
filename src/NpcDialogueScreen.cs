/*
 * Drives an NPC dialogue box from an Ink story, turning open, advance and close events into box
 * updates, voice, cinematics and chatter bubbles. An open event stores the story and accept
 * callback in fields that every later handler reads. It parses the opening line, may remap the
 * dialogue type for narrator display, shows the box, and for plain text types advances at once.
 * Each advance (from the advance button, accept, or a queued advance event) continues the story by
 * one line and either shows it in the box or routes a chatter-tagged line to a world bubble and
 * queues another advance. When the story cannot continue, a close event is queued, and the close
 * handler tears everything down.
 */
using Ink.Runtime;
using System;
using System.Linq;
using FixedPointy;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using NpcDialogueData = LansaLix.Ares.SharedSOs.NpcDialogueData;

namespace LansaLix
{
    /// <summary>
    /// The attribute and GetScreenName both use ScreenName.NpcDialogue, and the gamepad layer event
    /// sent on visibility changes uses GetScreenName, so keep the two in step.
    /// </summary>
    [ScreenName(ScreenName.NpcDialogue)]
    public sealed class NpcDialogueScreen : BaseScreen<NpcDialogueScreenVisual, NpcDialogueScreen.Components>
    {
        /// <summary>
        /// Replaced by each open event and invoked by OnAccept before the story advances; nothing
        /// in this class clears it on close, and a null value means accept only advances.
        /// </summary>
        private Action onAcceptCallback;
        /// <summary>
        /// Set only by the open handler, and read by the dazzle handler, every advance path and the
        /// tag helpers; each advance path returns without effect while it is null.
        /// </summary>
        private Story inkStory;

        /// <summary>
        /// IsDialogClosing looks up pending events under this same id, so the two must match for
        /// close detection to work.
        /// </summary>
        protected override SystemId EventSystemId => SystemId.NpcDialogueScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.NpcDialogue;
        }

        public override string GetVisualResourceName()
        {
            return "NpcDialogueScreenVisual";
        }

        /// <summary>
        /// Each visual callback hands its work to AddCallback, whose delegate receives the
        /// Components, so the UI handlers never capture component references themselves.
        /// </summary>
        protected override void OnRegisterVisual(NpcDialogueScreenVisual visual, Components comps)
        {
            visual.OnAcceptCallback = () => { AddCallback(a => OnAccept(visual, a)); };
            visual.OnAdvanceStoryCallback = () => { AddCallback(b => OnAdvanceStory(visual, b)); };
            visual.OnItemRewardHovered = (itemable, ui) =>
            {
                AddCallback(c =>
                {
                    // Item rewards pass an invalid second entity handle and also enable the quest
                    // reward helper, which the ability, cosmetic and value tooltips do not.
                    EventHoverUI evt = EventHoverUI.Create(c.networkRo.LocalEntityHandleInWorld, itemable,
                        EntityHandle.InvalidEntity, ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter);
                    evt.DisableRightClickHelper().EnableQuestRewardHelper();
                    c.events.AddEvent(evt);
                });
            };
            visual.OnAbilityRewardHovered = (ability, ui) =>
            {
                AddCallback(d =>
                {
                    EventHoverUI evt = EventHoverUI.Create(d.networkRo.LocalEntityHandleInWorld, ability,
                        ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter, false);
                    evt.DisableRightClickHelper();
                    d.events.AddEvent(evt);
                });
            };
            visual.OnCosmeticRewardHovered = (cosmetic, ui) =>
            {
                AddCallback(e =>
                {
                    EventHoverUI evt = EventHoverUI.Create(e.networkRo.LocalEntityHandleInWorld, cosmetic,
                        ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter);
                    evt.DisableRightClickHelper();
                    e.events.AddEvent(evt);
                });
            };
            visual.OnValueRewardHovered = (value, valueType, ui) =>
            {
                AddCallback(f =>
                {
                    EventHoverUI evt = EventHoverUI.Create(f.networkRo.LocalEntityHandleInWorld, value, valueType,
                        ui.LeftTooltipPos, ui.RightTooltipPos, TooltipAnchor.RightCenter);
                    evt.DisableRightClickHelper();
                    f.events.AddEvent(evt);
                });
            };
            // MoveInkStoryForward also invokes this callback, so any open reward tooltip is
            // dismissed each time the story advances.
            visual.OnRewardUnhovered = () => { AddCallback(g => { g.events.AddEvent(EventUnhoverUI.Create()); }); };
            // Showing the box pushes a gamepad UI layer keyed by this screen's name; hiding it
            // removes a layer without naming one.
            visual.OnVisibilityChanged = (visible) =>
            {
                AddCallback(h =>
                {
                    if (visible)
                    {
                        h.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
                    }
                    else
                    {
                        h.events.AddEvent(EventGamepadUILayerRemoved.Create());
                    }
                });
            };
            // Initialize runs only after every callback above has been assigned, so the visual
            // already has all its handlers when it is initialized.
            visual.Initialize(comps.networkRo.LocalEntityHandle, comps.clientAssetDb, comps.events.GetEventDB());
        }

        /// <summary>
        /// Wires the four dialogue events to their handlers on the screen's event stream; the open,
        /// advance and close handlers all share the inkStory field.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenNpcDialogueScreenDazzle>(comps.events,
                HandleEventOpenNpcDialogueScreenDazzle);
            EventHandlers.Subscribe<EventOpenNpcDialogueScreen>(comps.events, HandleEventOpenNpcDialogueScreen);
            EventHandlers.Subscribe<EventCloseNpcDialogueScreen>(comps.events, HandleEventCloseNpcDialogueScreen);
            EventHandlers.Subscribe<EventAdvanceNpcDialogue>(comps.events, HandleEventAdvanceNpcDialogue);
            screenStateHelper.SetMustClose();
        }


        protected override bool UseStandardUpdateWithVisual => true;

        /// <summary>
        /// This event carries no story, so the cinematic lookup below uses whatever inkStory the
        /// last open event stored, which may be null. The box is shown with no quest data, an empty
        /// key and the flag true, unlike the other Set calls.
        /// </summary>
        private void HandleEventOpenNpcDialogueScreenDazzle(EventOpenNpcDialogueScreenDazzle ev, bool wasQueued,
            Components comps)
        {
            NpcDialogueScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                var bodyPortraitMode = GetNpcDataPortraitMode(ev.NpcData, comps);

                // The sound is tried before Set so its visibility check sees the box as it was
                // before this event; it plays only if the box was hidden.
                TryPlayDialogueBoxOpenSoundEffects(ev.DialogueType, visual, comps);

                visual.Set(ev.DialogueType, ev.NpcData, null, string.Empty, comps.localizationRo, true,
                    bodyPortraitMode);
                // If a cinematic decoration is found, it is activated on the interactable;
                // otherwise the behaviour-activated event goes out instead, so exactly one of the
                // two happens.
                if (comps.vfxRequest.TryGetCinematicForNpcDialogue(inkStory, comps.NpcDialogueSystemRo,
                        comps.viewersDb, out IDataViewerCinematicDecoration dec))
                {
                    dec.ActivateNpcCinematic(comps.worldClient, ev.InteractableHandle, comps.events, comps.viewersDb);
                }
                else
                {
                    comps.events.AddEvent(EventNpcDialogueBehaviorActivated.Create(ev.InteractableHandle));
                }
            }
        }

        private void HandleEventOpenNpcDialogueScreen(EventOpenNpcDialogueScreen ev, bool wasQueued, Components comps)
        {
            NpcDialogueScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                // The story is stored first, because the voice lookup, the cinematic lookup and
                // MoveInkStoryForward below all read the field.
                inkStory = ev.InkStory;
                // The opening body text goes through the same parser as later story lines; its
                // stripped body output is discarded, and the box gets a localization key built
                // from the speaker and English key.
                NpcDialogueSystemHelper.TryParseInkLine(ev.BodyText, comps.assetLibrary, out string speakerName, out string englishKey,
                    out NpcDialogueData npcData, out string _);
                string localizationKey = comps.localizationRo.GetInkKeyFromEnglish(speakerName, englishKey);
                NpcDialogueType dialogueType = ev.DialogueType;

                // Narrator display remaps only the three NPC types, e.g. NpcQuestStart becomes
                // NarratorQuestStart; any other type passes through unchanged.
                if (npcData != null && npcData.UseNarratorDialogueDisplay)
                {
                    switch (dialogueType)
                    {
                        case NpcDialogueType.NpcText:
                            dialogueType = NpcDialogueType.NarratorText;
                            break;
                        case NpcDialogueType.NpcQuestStart:
                            dialogueType = NpcDialogueType.NarratorQuestStart;
                            break;
                        case NpcDialogueType.NpcQuestEnd:
                            dialogueType = NpcDialogueType.NarratorQuestEnd;
                            break;
                    }
                }

                // A valid interactable has its chatter bubble hidden while the dialogue box takes
                // over.
                if (ev.InteractableHandle.IsValid)
                {
                    comps.events.AddEvent(EventHideChatter.Create(ev.InteractableHandle));
                }

                // All voice is stopped before this line's voice starts, so an earlier line or
                // chatter voice cannot overlap it.
                comps.audioRequest.StopVo(AudioSystem.VoType.All);
                
                if (npcData != null)
                {
                    if (comps.NpcDialogueSystemRo.TryGetDialogueVoEvent(inkStory, speakerName, out string voEvent))
                    {
                        comps.audioRequest.PlayVo(voEvent, AudioSystem.VoType.Dialogue, Vector3.zero);
                    }

                    // The order is: a cinematic tag (external tag first, then story tags), then a
                    // visual-state tag, and otherwise the first-line behaviour event. A cinematic
                    // tag with no matching decoration falls through to the visual-state check.
                    if (CurrentInkStoryLineHasCinematicTag(ev.ExternalTag, out FxState cinematicFxState) &&
                        comps.vfxRequest.TryGetCinematicForNpcDialogue(inkStory, comps.NpcDialogueSystemRo,
                            comps.viewersDb, out IDataViewerCinematicDecoration dec))
                    {
                        dec.PlayCinematicForNpcDialogue(cinematicFxState, comps.networkRo.LocalEntityHandleInWorld,
                            comps.camera.CameraBrain);
                    }
                    else if (CurrentInkStoryLineHasVisualStateChangeTag(ev.ExternalTag,
                                 out InteractionStateTransitionTrigger visualTransitionTrigger))
                    {
                        WorldCommand cmd = new WorldCommandTriggerInteractionStateChangeFromInk(
                            comps.networkRo.LocalEntityHandleInWorld, visualTransitionTrigger);
                        comps.worldClient.BufferWorldCommand(cmd);
                    }
                    else
                    {
                        comps.events.AddEvent(EventNpcDialogueBehaviorFirstLine.Create(npcData));
                    }
                }

                // Portrait mode is resolved from the parsed NPC data, not from the event, so a
                // line whose parse gives null data gets the Default mode.
                Ares.SharedSOs.NpcDialogueData.PortraitMode bodyPortraitMode = GetNpcDataPortraitMode(npcData, comps);
                TryPlayDialogueBoxOpenSoundEffects(dialogueType, visual, comps);
                visual.Set(dialogueType, npcData, ev.QuestData, localizationKey, comps.localizationRo,
                    false, bodyPortraitMode);
                // Stored after Set so OnAccept uses this event's callback; a later open event
                // overwrites it.
                onAcceptCallback = ev.OnAcceptCallback;

                // Only the plain text types move straight on to the story's first line, with a
                // default and therefore silent advance sound. Quest start and end types stay on
                // the body text until an advance or accept arrives.
                if (inkStory != null && (dialogueType == NpcDialogueType.NpcText ||
                                         dialogueType == NpcDialogueType.NarratorText))
                {
                    MoveInkStoryForward(visual, comps, new EventReference());
                }
            }
        }

        /// <summary>
        /// Plays nothing when the box is already visible, so moving from one open event to the next
        /// does not repeat the open sound. Quest-complete types swap the default open sound for the
        /// turn-in sound.
        /// </summary>
        private void TryPlayDialogueBoxOpenSoundEffects(NpcDialogueType dialogueType, NpcDialogueScreenVisual visual, Components comps)
        {
            if (visual.IsVisible())
            {
                return;
            }

            EventReference openAudio = visual.GetOnDialogueBoxDefaultOpenAudio();
            if (NpcDialogueTypeHelper.IsQuestComplete(dialogueType))
            {
                openAudio = visual.GetOnDialogueBoxTurnInAudio();
            }

            comps.audioRequest.PlaySound(openAudio);
        }

        /// <summary>
        /// The close sound plays only if the box was visible. Stopping dialogue voice, deactivating
        /// every NPC cinematic and raising the deactivated event all happen even when no visual is
        /// registered.
        /// </summary>
        private void HandleEventCloseNpcDialogueScreen(EventCloseNpcDialogueScreen ev, bool wasQueued,
            Components comps)
        {
            NpcDialogueScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                if (visual.IsVisible())
                {
                    comps.audioRequest.PlaySound(visual.GetOnDialogueBoxAdvanceClose());
                }

                visual.SetVisible(false);
            }

            // Only dialogue voice is stopped here, whereas the open and advance paths stop all
            // voice types.
            comps.audioRequest.StopVo(AudioSystem.VoType.Dialogue);
            comps.vfxRequest.DeactivateAllNpcCinematics(comps.worldClient, comps.events, comps.viewersDb,
                comps.worldStateRo.GetWorldBoardDBRo(), comps.audioRequest, comps.vfxRequest);
            comps.events.AddEvent(EventNpcDialogueBehaviorDeactivated.Create());
        }

        /// <summary>
        /// The chatter branch of MoveInkStoryForward queues this event, so runs of chatter lines
        /// keep advancing without player input; these advances play no sound.
        /// </summary>
        private void HandleEventAdvanceNpcDialogue(EventAdvanceNpcDialogue ev, bool wasQueued, Components comps)
        {
            NpcDialogueScreenVisual visual = GetVisualSpecific();
            if (inkStory != null && visual != null)
            {
                MoveInkStoryForward(visual, comps, new EventReference());
            }
        }

        /// <summary>
        /// The callback runs before the story moves, so its side effects come before the next line
        /// is parsed or before the close event is queued.
        /// </summary>
        private void OnAccept(NpcDialogueScreenVisual visual, Components comps)
        {
            onAcceptCallback?.Invoke();
            MoveInkStoryForward(visual, comps, new EventReference());
        }

        /// <summary>
        /// This is the only caller that passes a real advance sound; the other callers pass a
        /// default EventReference.
        /// </summary>
        private void OnAdvanceStory(NpcDialogueScreenVisual visual, Components comps)
        {
            MoveInkStoryForward(visual, comps, visual.GetOnDialogueBoxAdvanceAudio());
        }

        /// <summary>
        /// Advances the story by one line and routes it to a cinematic, a visual state change, a
        /// chatter bubble or the dialogue box. When the story cannot continue, it queues a close
        /// event instead of closing directly.
        /// </summary>
        private void MoveInkStoryForward(NpcDialogueScreenVisual visual, Components comps,
            EventReference onAdvanceAudio)
        {
            if (inkStory == null)
            {
                return;
            }

            visual.OnRewardUnhovered?.Invoke();
            if (inkStory.canContinue)
            {
                // The advance sound plays only when there is a line to continue to; when the story
                // ends, no sound plays here.
                comps.audioRequest.PlaySound(onAdvanceAudio);
                // Continue also refreshes the story's currentTags, which the chatter, cinematic
                // and visual-state helpers below read for this new line.
                string nextLine = inkStory.Continue();
                // If a close event is already waiting for this screen, the story has still
                // advanced, but the box, voice and events are left alone.
                if (IsDialogClosing(comps))
                {
                    return;
                }

                // An empty line leaves the box on its previous content and queues neither an
                // advance nor a close.
                if (!string.IsNullOrEmpty(nextLine))
                {
                    NpcDialogueSystemHelper.TryParseInkLine(nextLine, comps.assetLibrary,
                        out string speakerName, out string englishKey, out NpcDialogueData npcData,
                        out string bodyText);
                    string localizationKey = comps.localizationRo.GetInkKeyFromEnglish(speakerName, englishKey);
                    // The localized text feeds the chatter bubble and the chat log, while the box
                    // itself receives the localization key.
                    string strippedText = ((ILocalizationSystem)comps.localizationRo).Localize(localizationKey);
                    NpcDialogueType dialogueType = NpcDialogueSystemHelper.GetDialogueType(
                        NpcDialogueType.NpcText,
                        npcData);

                    if (npcData != null)
                    {
                        // The voice lookup happens once up front, so both the chatter path and the
                        // normal path reuse hasVoEvent and voEvent.
                        bool hasVoEvent = comps.NpcDialogueSystemRo.TryGetDialogueVoEvent(inkStory, speakerName, out string voEvent);

                        // Same precedence as the open handler, but with an empty external tag, so
                        // only the new line's own Ink tags can pick a cinematic or visual state.
                        if (CurrentInkStoryLineHasCinematicTag(string.Empty, out FxState cinematicFxState) &&
                            comps.vfxRequest.TryGetCinematicForNpcDialogue(inkStory, comps.NpcDialogueSystemRo,
                                comps.viewersDb, out IDataViewerCinematicDecoration dec))
                        {
                            dec.PlayCinematicForNpcDialogue(cinematicFxState, comps.networkRo.LocalEntityHandleInWorld,
                                comps.camera.CameraBrain);
                        }
                        else if (CurrentInkStoryLineHasVisualStateChangeTag(string.Empty,
                                     out InteractionStateTransitionTrigger visualTransitionTrigger))
                        {
                            WorldCommand cmd = new WorldCommandTriggerInteractionStateChangeFromInk(
                                comps.networkRo.LocalEntityHandleInWorld, visualTransitionTrigger);
                            comps.worldClient.BufferWorldCommand(cmd);
                        }
                        else
                        {
                            // The chatter and next-line events need the NPC's interactable
                            // resolved to a live handle through its SO guid; if that fails, the
                            // line still goes to the box below.
                            EntityHandle interactableHandle = EntityHandle.InvalidEntity;
                            if (npcData.Interactable != null)
                            {
                                interactableHandle = comps.worldStateRo.GetInteractableDBRo()
                                    .FindInteractableWithSOGuid(npcData.Interactable.Guid);
                                if (interactableHandle.IsValid)
                                {
                                    // A chatter-tagged line is shown only as a world bubble. The
                                    // method queues another advance and returns before the voice
                                    // stop, the chat log entry and Set, so the box keeps its
                                    // previous line.
                                    if (CurrentInkStoryLineHasChatterTag())
                                    {
                                        WorldBoardDB.IReadonly worldBoardDbRo =
                                            comps.worldStateRo.GetWorldBoardDBRo();
                                        ClientOnlyPropertiesData clientOnlyPropertiesData = comps.assetLibrary
                                            .GetOrLoadGlobalGameData()
                                            .GetClientOnlyPropertiesData();

                                        if (hasVoEvent)
                                        {
                                            // The world position and voice event are passed only
                                            // when a voice exists; the position falls back to the
                                            // origin if the world board has no such entity.
                                            FixVec2 worldPosition = FixVec2.Zero;

                                            if (worldBoardDbRo.GetHasEntity(interactableHandle))
                                            {
                                                worldPosition = worldBoardDbRo.GetEntityPosition(interactableHandle);
                                            }

                                            comps.events.AddEvent(EventShowChatter.Create(interactableHandle,
                                                ChatterDisplayType.Npc, strippedText,
                                                clientOnlyPropertiesData.SecondsPerChatterChar,
                                                clientOnlyPropertiesData.MinSecondsChatter,
                                                worldPosition, voEvent));
                                        }
                                        else
                                        {
                                            comps.events.AddEvent(EventShowChatter.Create(interactableHandle,
                                                ChatterDisplayType.Npc, strippedText,
                                                clientOnlyPropertiesData.SecondsPerChatterChar,
                                                clientOnlyPropertiesData.MinSecondsChatter));
                                        }

                                        // Because the advance is queued rather than called
                                        // directly, each chatter line is issued as a separate
                                        // event-handling pass.
                                        comps.events.AddEvent(EventAdvanceNpcDialogue.Create());
                                        return;
                                    }

                                    // Reached only for non-chatter lines whose interactable
                                    // resolved to a valid handle.
                                    comps.events.AddEvent(
                                        EventNpcDialogueBehaviorNextLine.Create(npcData));
                                }
                            }
                        }

                        // Stops any playing voice and then starts this line's voice, so only the
                        // newest line is heard.
                        comps.audioRequest.StopVo(AudioSystem.VoType.All);

                        if (hasVoEvent)
                        {
                            comps.audioRequest.PlayVo(voEvent, AudioSystem.VoType.Dialogue, Vector3.zero);
                        }

                        // Only lines with NPC data are copied into chat; lines without NPC data
                        // still update the box below.
                        comps.events.AddEvent(EventShowNpcDialogueInChat.Create(npcData, strippedText));
                    }

                    // With null NPC data, GetNpcDataPortraitMode returns Default, so such lines
                    // still show with the default portrait.
                    Ares.SharedSOs.NpcDialogueData.PortraitMode portraitMode = GetNpcDataPortraitMode(npcData, comps);
                    visual.Set(dialogueType, npcData, null, localizationKey, comps.localizationRo, false, portraitMode);
                }
            }
            else
            {
                // Closing goes through the event so that the close handler's sound, voice,
                // cinematic and behaviour cleanup runs, and so IsDialogClosing can see it while it
                // is pending.
                comps.events.AddEvent(EventCloseNpcDialogueScreen.Create());
            }
        }

        /// <summary>
        /// Returns true as soon as any pending event for this screen's system id is a close event;
        /// an empty queue gives false.
        /// </summary>
        private bool IsDialogClosing(Components comps)
        {
            var eventsDb = comps.events.GetEventDB();
            var eventQueue = eventsDb.GetUnhandledEventsForSystem(SystemId.NpcDialogueScreen, comps.events);
            foreach (var curr in eventQueue)
            {
                if (curr is EventCloseNpcDialogueScreen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives Default when the data is null, has no valid player record assets, or its PR_Guid
        /// does not resolve to variable data. Otherwise it runs a boolean query for the local
        /// player: true gives PlayerRecordVarTrue and false gives PlayerRecordVarFalse.
        /// </summary>
        private Ares.SharedSOs.NpcDialogueData.PortraitMode GetNpcDataPortraitMode(NpcDialogueData NpcData, Components comps)
        {
            if (NpcData != null && NpcData.HasValidPlayerRecordAssets())
            {
                EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;

                if (comps.assetLibrary.TryGetData<PlayerRecordVariableData>(NpcData.PR_Guid,
                        out PlayerRecordVariableData prData))
                {
                    if (PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(playerHandle, prData,
                            comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary))
                    {
                        return Ares.SharedSOs.NpcDialogueData.PortraitMode.PlayerRecordVarTrue;
                    }
                    else
                    {
                        return Ares.SharedSOs.NpcDialogueData.PortraitMode.PlayerRecordVarFalse;
                    }
                }
            }

            return Ares.SharedSOs.NpcDialogueData.PortraitMode.Default;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the literal "chatter"; a null story or an empty
        /// tag list gives false.
        /// </summary>
        private bool CurrentInkStoryLineHasChatterTag()
        {
            if (inkStory != null && inkStory.currentTags != null && inkStory.currentTags.Count > 0)
            {
                foreach (string currentTag in inkStory.currentTags)
                {
                    if (currentTag == "chatter")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An external tag is checked before the story's own tags and wins over them. Among story
        /// tags, the first one that matches a cinematic decides, and unknown tags are skipped. The
        /// out value is INVALID whenever the method returns false.
        /// </summary>
        private bool CurrentInkStoryLineHasCinematicTag(string externalTag, out FxState cinematicFxState)
        {
            // Maps the twelve exact tag strings to their cinematic states; any other string,
            // including differently cased ones, gives INVALID.
            static FxState GetCinematicTag(string tag)
            {
                switch (tag)
                {
                    case "cinematic01":
                        return FxState.Cinematic01;
                    case "cinematic02":
                        return FxState.Cinematic02;
                    case "cinematic03":
                        return FxState.Cinematic03;
                    case "cinematic04":
                        return FxState.Cinematic04;
                    case "cinematic05":
                        return FxState.Cinematic05;
                    case "cinematic06":
                        return FxState.Cinematic06;
                    case "cinematic07":
                        return FxState.Cinematic07;
                    case "cinematic08":
                        return FxState.Cinematic08;
                    case "cinematic09":
                        return FxState.Cinematic09;
                    case "cinematic10":
                        return FxState.Cinematic10;
                    case "cinematic11":
                        return FxState.Cinematic11;
                    case "cinematic12":
                        return FxState.Cinematic12;
                    default:
                        return FxState.INVALID;
                }
            }

            // Worked example: with no external tag and story tags chatter, cinematic02,
            // cinematic05, chatter maps to INVALID and is skipped, so the result is true with
            // Cinematic02.
            cinematicFxState = FxState.INVALID;
            if (!string.IsNullOrEmpty(externalTag))
            {
                cinematicFxState = GetCinematicTag(externalTag);
                if (cinematicFxState != FxState.INVALID)
                {
                    return true;
                }
            }

            if (inkStory != null && inkStory.currentTags != null && inkStory.currentTags.Count > 0)
            {
                foreach (string currentTag in inkStory.currentTags)
                {
                    cinematicFxState = GetCinematicTag(currentTag);
                    if (cinematicFxState != FxState.INVALID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same order as the cinematic helper: a non-empty external tag that matches wins;
        /// otherwise the first matching story tag decides, and NONE is left in the out value on
        /// false.
        /// </summary>
        private bool CurrentInkStoryLineHasVisualStateChangeTag(string externalTag,
            out InteractionStateTransitionTrigger visualTransitionTrigger)
        {
            // Only visualState01 to visualState05 map, each to the transition trigger with the
            // same number, e.g. visualState03 gives InkVisualStateChange03; anything else gives
            // NONE.
            static InteractionStateTransitionTrigger GetVisualStateChangeTriggerSource(string tag)
            {
                switch (tag)
                {
                    case "visualState01":
                        return InteractionStateTransitionTrigger.InkVisualStateChange01;
                    case "visualState02":
                        return InteractionStateTransitionTrigger.InkVisualStateChange02;
                    case "visualState03":
                        return InteractionStateTransitionTrigger.InkVisualStateChange03;
                    case "visualState04":
                        return InteractionStateTransitionTrigger.InkVisualStateChange04;
                    case "visualState05":
                        return InteractionStateTransitionTrigger.InkVisualStateChange05;
                    default:
                        return InteractionStateTransitionTrigger.NONE;
                }
            }

            visualTransitionTrigger = InteractionStateTransitionTrigger.NONE;
            if (!string.IsNullOrEmpty(externalTag))
            {
                visualTransitionTrigger = GetVisualStateChangeTriggerSource(externalTag);
                if (visualTransitionTrigger != InteractionStateTransitionTrigger.NONE)
                {
                    return true;
                }
            }

            if (inkStory != null && inkStory.currentTags != null && inkStory.currentTags.Count > 0)
            {
                foreach (string currentTag in inkStory.currentTags)
                {
                    visualTransitionTrigger = GetVisualStateChangeTriggerSource(currentTag);
                    if (visualTransitionTrigger != InteractionStateTransitionTrigger.NONE)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Holds the dependencies this screen uses on top of the base components; they are filled
        /// from application state before any handler can read them.
        /// </summary>
        public sealed class Components : BaseScreen<NpcDialogueScreenVisual, Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public AppViewersDB viewersDb;
            public AssetLibrary assetLibrary;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public NpcDialogueSystem.State.IReadonly NpcDialogueSystemRo;
            public WorldClient worldClient;
            public WorldState.IReadonly worldStateRo;
            public WorldEngine.IReadonly worldEngineRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                viewersDb = appState.AppViewersDB;
                assetLibrary = appState.AssetLibrary;
                vfxRequest = appState.GetVisualEffectsStateRequest();
                NpcDialogueSystemRo = appState.GetDialogueSystemRo();
                worldClient = appState.WorldClient;
                // The world state and world engine views are both taken from the WorldClient held
                // in the same application state.
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
            }

            /// <summary>
            /// Only worldStateRo is cleared; the portrait query and the chatter lookups read it, so
            /// they rely on the screen being initialized.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
            }
        }
    }
}
