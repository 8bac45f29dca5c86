/*
 * Provides helpers for NPC dialogue driven by Ink stories. It loads story JSON synchronously
 * through Addressables, splits raw Ink lines into speaker, text and audio cue, and switches NPC
 * dialogue types to narrator types when an NPC asks for it. To preview the next line, it reads
 * from a copy of the interactable's running story if there is one, or otherwise loads the asset
 * and jumps to the knot; it reads one line, then parses it to find the NPC and the display type.
 * Voiceover event names come from a CRC of the lowercased file, knot and line index, combined with
 * the speaker.
 */
#define LANSALIX_LOGGING_ENABLED

using Ink.Runtime;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LansaLix
{
    public static class NpcDialogueSystemHelper
    {
        public const string CHATTER_TAG                  = "chatter";
        public const string CINEMATIC01_TAG              = "cinematic01";
        public const string CINEMATIC02_TAG              = "cinematic02";
        public const string CINEMATIC03_TAG              = "cinematic03";
        public const string CINEMATIC04_TAG              = "cinematic04";
        public const string CINEMATIC05_TAG              = "cinematic05";
        public const string CINEMATIC06_TAG              = "cinematic06";
        public const string CINEMATIC07_TAG              = "cinematic07";
        public const string CINEMATIC08_TAG              = "cinematic08";
        public const string CINEMATIC09_TAG              = "cinematic09";
        public const string CINEMATIC10_TAG              = "cinematic10";
        public const string CINEMATIC11_TAG              = "cinematic11";
        public const string CINEMATIC12_TAG              = "cinematic12";
        public const string VISUALSTATECHANGE01_TAG      = "visualState01";
        public const string VISUALSTATECHANGE02_TAG      = "visualState02";
        public const string VISUALSTATECHANGE03_TAG      = "visualState03";
        public const string VISUALSTATECHANGE04_TAG      = "visualState04";
        public const string VISUALSTATECHANGE05_TAG      = "visualState05";



        public static bool TryLoadInkStoryFile(AssetReference inkAsset, string knot, out string storyJson)
        {
            // WaitForCompletion blocks until the load ends, so the caller gets the text back
            // directly instead of through a callback.
            var asyncOp = Addressables.LoadAssetAsync<UnityEngine.TextAsset>(inkAsset.RuntimeKey);
            asyncOp.WaitForCompletion();

            // A failed status and a null asset are handled the same way: the output is an empty
            // string and the method returns false. The knot is used only in the error message.
            if (asyncOp.Status == AsyncOperationStatus.Failed || asyncOp.Result == null)
            {
                Log.Error(LogGroups.Gameplay, $"Unable to load ink story content: {knot} - {asyncOp.DebugName}");
                storyJson = string.Empty;
                return false;
            }

            storyJson = asyncOp.Result.text;

            // The text has already been read into a string, so it can still be used after the
            // handle is released.
            Addressables.Release(asyncOp);

            return true;
        }

        public static void TryParseInkLine(string inkLineText, AssetLibrary assetLibrary, out string speaker, out string outputText, out NpcDialogueData npcData, out string audioCue)
        {
            // Doubled quote pairs are removed first, then the line is split at the first colon
            // only, so later colons stay in the text. For example, "Mira@Greet: Hi: there" gives
            // speaker "Mira@Greet" and text "Hi: there".
            var splitLine = inkLineText.Replace("\"\"", "").Split(new[] { ':' }, 2);
            audioCue = string.Empty;

            if (splitLine.Length == 2)
            {
                speaker = splitLine[0].Trim();
                outputText = splitLine[1].Trim();
            }
            else
            {
                speaker = string.Empty;
                // With no colon, the whole line becomes the text without trimming, and the speaker
                // is empty.
                outputText = splitLine[0];
            }

            if (!string.IsNullOrEmpty(speaker))
            {
                // For example, "Mira@Greet" becomes speaker "Mira" and audio cue "Greet". A
                // speaker without '@' is left as it is, and the cue stays empty.
                var speakerAudioCue = speaker.Split(new[] { '@' }, 2); // Pull out any audio cue listed in weave
                if (speakerAudioCue.Length > 1)
                {
                    speaker = speakerAudioCue[0].Trim();
                    audioCue = speakerAudioCue[1].Trim();
                    if (speakerAudioCue.Length > 2)
                    {
                        Log.Warning(LogGroups.Audio, $"Trying to play more than 1 NPC sounds in dialogue line: {inkLineText}");
                    }
                }
            }

            // The NPC lookup runs even when the speaker is empty, so npcData depends on what the
            // NPC list returns for that name.
            var npcDB = assetLibrary.GetOrLoadGlobalGameData().GetNpcListData();
            npcData = npcDB.GetNpcWithInkName(speaker);
        }

        public static NpcDialogueType GetDialogueType(NpcDialogueType dialogueTypeDefault, NpcDialogueData npcData)
        {
            // Only the three NPC types are changed to their narrator versions. Any other type, or
            // null npcData, is returned unchanged.
            NpcDialogueType dialogueType = dialogueTypeDefault;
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

            return dialogueType;
        }

        public static bool TryGetDialogueForInteractableInkStory(EntityHandle interactableHandle, EntityHandle localEntityHandle, PlayerRecordDBV2.IReadonly playerRecordDbRo, AssetLibrary assetLibrary, out AssetReference inkJsonAsset, out string inkKnot)
        {
            // First, figure out which conversation path to use based off currently available
            if (playerRecordDbRo.TryGetRolledDialogueEvent(localEntityHandle, interactableHandle, out string dialogueEventId))
            {

                // The rolled event is specific to the pair of local entity and interactable. If
                // either lookup fails, both outputs are set to null.
                if (assetLibrary.TryGetData<NpcDialogueEventData>(dialogueEventId, out NpcDialogueEventData eventData, true))
                {
                    inkJsonAsset = eventData.InkJSONFile;
                    inkKnot = eventData.InkKnot;
                    return true;
                }
            }

            inkJsonAsset = null;
            inkKnot = null;
            return false;
        }

        public static bool TryGetWillOpenDialogueScreenType(EntityHandle interactableHandle, EntityHandle localEntityHandle, AssetReference inkJsonAsset, string inkKnot, NpcDialogueSystem.State.IReadonly dialogueRo, AssetLibrary assetLibrary, out NpcDialogueType dialogueType, out NpcDialogueData npcData)
        {
            var line = string.Empty;
            // NpcText is the starting type that GetDialogueType may later change. On a false
            // return it is left at NpcText and npcData stays null.
            dialogueType = NpcDialogueType.NpcText;
            npcData = null;

            // An active story takes priority over the asset. If it exists but cannot continue, the
            // line stays empty and the method returns false without loading the asset, because of
            // the else-if.
            if (dialogueRo.ActiveStoriesRo.TryGetValue(interactableHandle, out var dialogueWrapper))
            {
                if (dialogueWrapper.inkStory.canContinue)
                {
                    var tempStory = new Story(dialogueWrapper.inkStory.ToJson()); // Copy the ink story to jump to the spot we want to look ahead at
                    // With a handler attached, Ink reports runtime errors to it instead of
                    // throwing, and the empty body drops them.
                    tempStory.onError += (message, error) => {};
                    // The content copy starts at the beginning, so loading the live state moves it
                    // to the current position. Continue can then run on the copy while the real
                    // story stays where it is.
                    tempStory.state.LoadJson(dialogueWrapper.inkStory.state.ToJson());
                    line = WillOpenDialogueScreenType_ReadLine(tempStory);
                }
            }
            else if (inkJsonAsset != null && inkKnot != null && TryLoadInkStoryFile(inkJsonAsset, inkKnot, out var storyJson))
            {
                var story = new Story(storyJson);
                story.onError += (message, error) => { };
                // A freshly loaded story is moved to the knot before its first line is read.
                story.ChoosePathString(inkKnot);
                line = WillOpenDialogueScreenType_ReadLine(story);
            }

            if (string.IsNullOrEmpty(line))
            {
                return false;
            }

            // Only npcData is used from the parse, for the type mapping; the speaker, text and
            // audio cue are discarded.
            TryParseInkLine(line, assetLibrary, out string speaker, out string outputText, out npcData, out string audioCue);
            dialogueType = GetDialogueType(dialogueType, npcData);

            return true;
        }

        // Based on NpcDialogSystemHelpers.ReadLine. Prevents some effects from playing that are not wanted.
        static string WillOpenDialogueScreenType_ReadLine(Story inkStory)
        {
            inkStory.allowMissingExternalFunctions = true; // Bound externals get cleared between saves

            var inkLineExternal = "";
            // The lambdas only record the quest text argument and show no quest UI. A line
            // delivered through a quest external can then replace the output of Continue.
            inkStory.BindExternalFunction("SHOW_QUEST_BEGIN", (string text, string acceptHead, string declineHead, string externalTag) => { inkLineExternal = text; });
            inkStory.BindExternalFunction("SHOW_QUEST_TURN_IN", (string text, string acceptHead, string externalTag) => { inkLineExternal = text; });

            // Continue runs the story up to the next line and calls any bound externals it passes
            // on the way.
            var currentLine = inkStory.Continue();

            if (!string.IsNullOrEmpty(inkLineExternal))
            {
                currentLine = inkLineExternal;
            }
            return currentLine;
        }

        public static string GetDialogueVoFmodEventPath(string inkFileName, string knotName, string speakerName, int lineIndex)
        {
            var fmodEvent = GetDialogueVoFmodEvent(inkFileName, knotName, speakerName, lineIndex);
            // For example, speaker "Mira" with event "VO_Mira_123" gives
            // "event:/Voiceover/NPC/Mira/VO_Mira_123".
            return GetNpcVoFmodEventPath(speakerName, fmodEvent);
        }

        public static string GetNpcVoFmodEventPath(string speakerName, string fmod_event)
        {
            return $"event:/Voiceover/NPC/{speakerName}/" + fmod_event;
        }

        public static string GetDialogueVoFmodEvent(string inkFileName, string knotName, string speakerName, int lineIndex)
        {
            // The speaker is not part of the hash, so the speaker's name is added to the event
            // name separately.
            var hashCode = GetDialogueVoHashCode(inkFileName, knotName, lineIndex);
            return string.Format("VO_{0}_{1}", speakerName, hashCode);
        }

        static uint GetDialogueVoHashCode(string inkFileName, string knotName, int lineIndex)
        {
            var hashString = $"{inkFileName}_{knotName}_{lineIndex}";
            // Lowercasing makes file and knot names that differ only in case produce the same CRC;
            // for example, "Town_Intro_3" becomes "town_intro_3" before hashing.
            hashString = hashString.ToLowerInvariant();

            return CoreCRC.GenerateCRC(hashString);
        }

        public static string GetChatterVoFmodEvent(NpcChatterType type, string speakerName, int chatterLineNumber, bool isConditional)
        {
            return !isConditional ?
                string.Format("VO_{0}Chatter_{1}_{2}", type, speakerName, chatterLineNumber) :
                string.Format("VO_{0}Chatter_C_{1}_{2}", type, speakerName, chatterLineNumber);
        }
    }
}
