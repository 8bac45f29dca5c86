/*
 * Describes one step that a transition runs: a command named by a string, plus loosely typed
 * parameter slots, stored as a Unity asset. GetCommand parses commandName into
 * SequencingEventCommand on first use and caches it. The TryGet methods read the same slots as
 * whichever typed value a command needs, such as a screen, an objective, a vote type or a
 * player-record variable looked up through an AssetLibrary. Each TryGet method assigns its out
 * values first and logs and returns false on a missing or unparsable parameter; every Enum.Parse
 * call sits inside a try block.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/Interactables/SequencingEvent")]
    public class InteractionStateSequencingEvent : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        /// <summary>
        /// Not serialized. It starts as None and GetCommand fills it from commandName, so ToString
        /// shows None until GetCommand has run.
        /// </summary>
        private SequencingEventCommand command;
        [SerializeField] private string commandName = string.Empty;
        [SerializeField] private string paramString1 = string.Empty;
        [SerializeField] private string paramString2 = string.Empty;
        [SerializeField] private string paramString3 = string.Empty;
        [SerializeField] private bool paramBool;
        [SerializeField] private int paramInt1;
        [SerializeField] private int paramInt2;
        [SerializeField] private Fix paramFixed1 = Fix.Zero;
        [SerializeField, ScriptableObjectToGuid("Asset", typeof(BaseData))]
        private string paramAsset = string.Empty;

        /// <summary>
        /// Holds accepted world-state parameter values; nothing in this class checks a parameter
        /// against it.
        /// </summary>
        public static readonly List<string> ValidWorldStateParams = new List<string> { "hub" };

        /// <summary>
        /// Resolve a ParamString containing a ScreenName
        /// </summary>
        public bool TryGetScreenNameParam(out ScreenName screenName, out string titleText, out string buttonText)
        {
            screenName = ScreenName.None;
            titleText = string.Empty;
            buttonText = string.Empty;
            
            try
            {
                if (string.IsNullOrEmpty(paramString1))
                {
                    Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid ScreenName param: (null)");
                    return false;
                }

                // Enum.Parse here is case-sensitive and also accepts a numeric string. An unknown
                // name throws and lands in the catch, which leaves screenName None and both texts
                // empty.
                screenName = (ScreenName)Enum.Parse(typeof(ScreenName), paramString1);
                titleText = paramString2;
                buttonText = paramString3;
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid ScreenName param: " + paramString1 + ", error: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Resolve a ParamString1 containing a GameStateParams
        /// </summary>
        public bool TryGetGameStateParam(out string gameParamValue)
        {
            // Any non-empty paramString1 is accepted as the game-state value.
            if (!string.IsNullOrEmpty(paramString1))
            {
                gameParamValue = paramString1;
                return true;
            }
            
            gameParamValue = string.Empty;
            return false;
        }
        
        public SequencingEventCommand GetCommand()
        {
            // Parsing is retried on every call while the cached value is None. An empty or bad
            // commandName is therefore parsed again on each call, and logged again each time if it
            // is bad.
            if (command == SequencingEventCommand.None)
            {
                TryGetCommandFromName(out command);
            }
            return command;
        }

        public string GetParamString1()
        {
            return paramString1;
        }

        public string GetParamString2()
        {
            return paramString2;
        }

        public string GetParamString3()
        {
            return paramString3;
        }

        public bool GetParamBool()
        {
            return paramBool;
        }

        public int GetParamInt1()
        {
            return paramInt1;
        }

        public int GetParamInt2()
        {
            return paramInt2;
        }

        public Fix GetParamFixed1()
        {
            return paramFixed1;
        }

        /// <summary>
        /// Overridable hook; the base version allows every client.
        /// </summary>
        [Obsolete]
        public virtual bool CanResolveForClient(EntityHandle entityLocalClient, EntityHandle entityInstigator)
        {
            return true;
        }

        public override string ToString()
        {
            return $"Sequencing Event: {command}";
        }

        private bool TryGetCommandFromName(out SequencingEventCommand result)
        {
            result = SequencingEventCommand.None;

            try
            {
                if (string.IsNullOrEmpty(commandName))
                {
                    return false; 
                }
                // An unparsable command name is logged as an error, whereas the parameter parses
                // only warn.
                result = (SequencingEventCommand)Enum.Parse(typeof(SequencingEventCommand), commandName);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Gameplay, "[SequencingEvent] invalid SequencingEventCommand param: " + commandName + ", error: " + e.Message);
            }

            return false;
        }

        public bool TryGetStageObjectiveVariableParam(out StageRecordCustomVariable objective)
        {
            // BossEncounterDefeated is a real member used as the failure value, so callers must
            // check the return value rather than the out value.
            objective = StageRecordCustomVariable.BossEncounterDefeated;
            
            try
            {
                if (string.IsNullOrEmpty(paramString1))
                {
                    Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid StageRecordCustomVariable  param: (null)");
                    return false;
                }

                objective = (StageRecordCustomVariable)Enum.Parse(typeof(StageRecordCustomVariable), paramString1);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid StageRecordCustomVariable param: " + paramString1 + ", error: " + e.Message);
            }

            return false;
        }
        
        /// <summary>
        /// Resolves paramAsset to a PlayerRecordVariableData through the asset library and returns
        /// false when it is not found.
        /// </summary>
        public bool TryGetSetPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVariable, out int varInt,out bool varBool, out byte varByte,AssetLibrary assetLibrary)
        {
            varInt = default;
            varBool = default;
            varByte = default;
            bool assetFound = assetLibrary.TryGetData(paramAsset, out playerRecordVariable, true);

            try
            {
               
                if (!assetFound)
                {
                    Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid; No PlayerRecordVariableData specified.");
                    return false;
                }

                // Only the out value matching the variable's DataType is filled from the
                // parameters; the other two stay at their defaults. A DataType outside the three
                // cases still returns true with all three at their defaults.
                switch (playerRecordVariable.DataType)
                {
                    case PlayerRecordVariableDataType.Integer:
                        varInt = paramInt1;
                        break;
                    case PlayerRecordVariableDataType.Bool:
                        varBool = paramBool;
                        break;
                    case PlayerRecordVariableDataType.Byte:
                        // The cast is unchecked by default, so values outside 0..255 wrap: 300
                        // becomes 44 and -1 becomes 255.
                        varByte = (byte)paramInt1;
                        break;
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid " + playerRecordVariable.name + " params: " + paramString1 + " " + paramString2 + ", error: " + e.Message);
            }

            return false;
        }
        
        public bool TryGetIncPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVariable, out int varInt, AssetLibrary assetLibrary)
        {
            // The lookup's own result is ignored; success is judged by whether the variable came
            // back null.
            assetLibrary.TryGetData(paramAsset, out playerRecordVariable, true);
            varInt = default;

            try
            {
                if (playerRecordVariable == null)
                {
                    Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid. No PlayerRecordVariableData specified.");
                    return false;
                }

                // The increment is taken from paramInt1 unchanged, so a negative value passes
                // through as is.
                varInt = paramInt1;
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid " + playerRecordVariable.name + " params: " + paramString1  + ", error: " + e.Message);
            }

            return false;
        }

        public bool TryGetPartyVoteTypeVariableParam(out PartyVoteType voteType)
        {
            // The out value stays PartyVoteType.Invalid on any failure. It is parsed from
            // paramString1, the same slot the other enum parameters use.
            voteType = PartyVoteType.Invalid;

            try
            {
                if (string.IsNullOrEmpty(paramString1))
                {
                    Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid PartyVoteType  param: (null)");
                    return false;
                }

                voteType = (PartyVoteType)Enum.Parse(typeof(PartyVoteType), paramString1);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Gameplay, "[SequencingEvent] invalid PartyVoteType param: " + paramString1 + ", error: " + e.Message);
            }

            return false;
        }
    }
}
