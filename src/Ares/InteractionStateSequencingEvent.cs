/*
 * Holds one scripted command for an interaction transition as a ScriptableObject, with the command
 * name and generic parameters (three strings, two ints, a bool, a fixed-point value and an asset
 * GUID) typed in the editor. GetCommand parses commandName into a SequencingEventCommand and
 * caches it, while the TryGet...Param methods read the same generic fields in the way a given
 * command needs, parsing enum names from paramString1 or resolving paramAsset through an
 * AssetLibrary. Each TryGet method first sets its out values to defaults, logs a warning when a
 * parameter is missing or cannot be parsed, and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
	[CreateAssetMenu(menuName = "Artemis/Interactables/SequencingEvent")]
	public class InteractionStateSequencingEvent : ScriptableObject
	{
		public static readonly List<String> ValidWorldStateParams = new List<String>() { "hub" };

		[SerializeField]
		string commandName = String.Empty;
		[SerializeField]
		string paramString1 = String.Empty;
		[SerializeField]
		string paramString2 = String.Empty;
		[SerializeField]
		string paramString3 = String.Empty;
		[SerializeField]
		bool paramBool = false;
		[SerializeField]
		int paramInt1 = 0;
		[SerializeField]
		int paramInt2 = 0;
		[SerializeField]
		Fix paramFixed1 = Fix.Zero;
		[ScriptableObjectToGuid("Asset", typeof(BaseData))]
		[SerializeField]
		string paramAsset = String.Empty;
	    /// <summary>
	    /// Cached parsed command, not serialized; GetCommand parses again whenever it still equals
	    /// SequencingEventCommand.None.
	    /// </summary>
	    SequencingEventCommand command;

	    public bool TryGetScreenNameParam(out ScreenName screenName, out string titleText, out string buttonText)
	    {
	        screenName = ScreenName.None;
	        titleText = String.Empty;
	        buttonText = String.Empty;

	        // paramString1 is the ScreenName name, paramString2 the title and paramString3 the
	        // button text; Enum.Parse is case-sensitive and throws for text that is neither a
	        // member name nor a number, and the catch turns that into a warning and false.
	        try
	        {
	            if (String.IsNullOrEmpty(paramString1))
	            {
	                Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid ScreenName param: (null)");
	                return false;
	            }
	            screenName = (ScreenName)Enum.Parse(typeof(ScreenName), paramString1);
	            titleText = paramString2;
	            buttonText = paramString3;
	            return true;
	        } 
	        catch (Exception e)
	        {
	            Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid ScreenName param: {paramString1}, error: {e.Message}");
	        }
	        return false;
	    }

	    public bool TryGetGameStateParam(out string gameParamValue)
	    {
	        // Any non-empty paramString1 is accepted and returned unchanged.
	        if (!String.IsNullOrEmpty(paramString1))
	        {
	            gameParamValue = paramString1;
	            return true;
	        }
	        gameParamValue = string.Empty;
	        return false;
	    }

	    public SequencingEventCommand GetCommand()
	    {
	        // If commandName is empty or does not parse, command stays None, so each later call
	        // parses again and, for a bad name, logs the error again.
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

	    [Obsolete]
	    public virtual bool CanResolveForClient(EntityHandle entityLocalClient, EntityHandle entityInstigator)
	    {
	        return true;
	    }

	    public override string ToString()
	    {
	        // Prints the cached field, so before the first GetCommand call it shows the unparsed
	        // default.
	        return $"Sequencing Event: {command}";
	    }

	    bool TryGetCommandFromName(out SequencingEventCommand result)
	    {
	        result = SequencingEventCommand.None;
	        try
	        {
	            if (String.IsNullOrEmpty(commandName))
	            {
	                return false;
	            }
	            result = (SequencingEventCommand)Enum.Parse(typeof(SequencingEventCommand), commandName);
	            return true;
	        }
	        catch (Exception e)
	        {
	            Log.Error(LogGroups.Gameplay, $"[SequencingEvent] invalid SequencingEventCommand param: {commandName}, error: {e.Message}");
	        }
	        return false;
	    }

	    public bool TryGetStageObjectiveVariableParam(out StageRecordCustomVariable objective)
	    {
	        // On failure objective still holds BossEncounterDefeated, so only the return value
	        // tells whether a name was parsed.
	        objective = StageRecordCustomVariable.BossEncounterDefeated;
	        try
	        {
	            if (String.IsNullOrEmpty(paramString1))
	            {
	                Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid StageRecordCustomVariable  param: (null)");
	                return false;
	            }
	            objective = (StageRecordCustomVariable)Enum.Parse(typeof(StageRecordCustomVariable), paramString1);
	            return true;
	        }
	        catch (Exception e)
	        {
	            Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid StageRecordCustomVariable param: {paramString1}, error: {e.Message}");
	        }
	        return false;
	    }

	    public bool TryGetSetPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVariable, out int varInt, out bool varBool, out byte varByte, AssetLibrary assetLibrary)
	    {        
	        varInt = 0;
	        varBool = false;
	        varByte = 0;
	        
	        // paramAsset is a GUID looked up in assetLibrary; this lookup runs before the try, so
	        // an exception from it is not caught here.
	        bool variableFound = assetLibrary.TryGetData(paramAsset, out playerRecordVariable);

	        try
	        {            
	            if (!variableFound)
	            {
	                Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid; No PlayerRecordVariableData specified.");
	                return false;
	            }
	            // Only the out value that matches the variable's DataType is filled, from
	            // paramInt1 or paramBool; the other two keep 0 or false, and a DataType not listed
	            // leaves all three at their defaults while still returning true.
	            switch (playerRecordVariable.DataType)
	            {
	                case PlayerRecordVariableDataType.Integer:
	                    varInt = paramInt1;
	                    break;
	                case PlayerRecordVariableDataType.Bool:
	                    varBool = paramBool;
	                    break;
	                case PlayerRecordVariableDataType.Byte:
	                    // In the default unchecked context a paramInt1 outside 0 to 255 keeps only
	                    // its low 8 bits, e.g. 300 becomes 44.
	                    varByte = (byte)paramInt1;
	                    break;
	            }
	            return true;
	        }
	        catch (Exception e)
	        {
	            Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid {playerRecordVariable.name} params: {paramString1} {paramString2}, error: {e.Message}");
	        }
	        return false;
	    }

	    public bool TryGetIncPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVariable, out int varInt, AssetLibrary assetLibrary)
	    {
	        // Unlike the Set variant, success here depends on playerRecordVariable being non-null,
	        // not on what TryGetData returns.
	        assetLibrary.TryGetData(paramAsset, out playerRecordVariable);
	        varInt = 0;
	        try
	        { 
	            if (playerRecordVariable == null)
	            {
	                Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid. No PlayerRecordVariableData specified.");
	                return false;
	            }
	            // paramInt1 is passed through as varInt with no range check.
	            varInt = paramInt1;
	            return true;
	        }
	        catch (Exception e)
	        {
	            Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid {playerRecordVariable.name} params: {paramString1}, error: {e.Message}");
	        }
	        return false;
	    }

	    /// <summary>
	    /// InteractionStateMachine.TryGetVotingChoiceType calls this on events whose command is
	    /// ForInstigatorClient_PartyStartVote, so the vote type is the name in paramString1.
	    /// </summary>
	    public bool TryGetPartyVoteTypeVariableParam(out PartyVoteType voteType)
	    {
	        voteType = PartyVoteType.Invalid;
	        try
	        {
	            if (String.IsNullOrEmpty(paramString1))
	            {
	                Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid PartyVoteType  param: (null)");
	                return false;
	            }
	            voteType = (PartyVoteType)Enum.Parse(typeof(PartyVoteType), paramString1);
	            return true;
	        }
	        catch (Exception e)
	        {
	            Log.Warning(LogGroups.Gameplay, $"[SequencingEvent] invalid PartyVoteType param: {paramString1}, error: {e.Message}");
	        }
	        return false;
	    }
	}
}
