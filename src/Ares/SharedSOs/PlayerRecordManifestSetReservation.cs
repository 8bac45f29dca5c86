/*
 * Represents a named range of set IDs and the variables placed in it. Adding a variable finds a
 * slot first-fit among existing sets of the same data type and scope, or opens a new set when none
 * has room, then writes the chosen set ID and position back onto the variable before listing it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

[System.Serializable]
public sealed class PlayerRecordManifestSetReservation
{
    [SerializeField]
    private string name = string.Empty;
    public string Name => name;

    [SerializeField]
    private short minSetId;
    public short MinSetId => minSetId;

    [SerializeField]
    private short maxSetId;
    public short MaxSetId => maxSetId;

    [SerializeField]
    private List<PlayerRecordManifestSetInformation> setInformation = new List<PlayerRecordManifestSetInformation>();
    public IReadOnlyList<PlayerRecordManifestSetInformation> SetInformation => setInformation;

    [SerializeField]
    private List<PlayerRecordVariableData> playerRecordVariables = new List<PlayerRecordVariableData>();
    public IReadOnlyList<PlayerRecordVariableData> PlayerRecordVariables => playerRecordVariables;
    
    public PlayerRecordManifestSetReservation(){}
    public PlayerRecordManifestSetReservation(string setName, short setMinSetId, short setMaxSetId)
    {
        name = setName;
        minSetId = setMinSetId;
        maxSetId = setMaxSetId;
    }

    /// <summary>
    /// Only on success are the variable's set ID and position overwritten and the variable
    /// appended; on failure it is left untouched.
    /// </summary>
    public bool TryAddPlayerRecordVariable(PlayerRecordVariableData playerRecordVariable)
    {
        if (TryGetNextAvailableSetAndPosition(playerRecordVariable, out var chosenSet, out var position))
        {
            playerRecordVariable.SetId = chosenSet;
            playerRecordVariable.SetPosition = position;
            playerRecordVariables.Add(playerRecordVariable);
            return true;
        }
        return false;
    }

    /// <summary>
    /// First index is SetId, second is index in set
    /// If it isn't in a set both are zero
    /// </summary>
    public bool TryGetNextAvailableSetAndPosition(PlayerRecordVariableData playerRecordVariable, out short setId, out int setPosition)
    {
        //Get the first set that's the right type with space, and uses this variable's scope
        foreach (PlayerRecordManifestSetInformation setInfo in setInformation)
        {
            if (setInfo.SetDataType == playerRecordVariable.DataType && setInfo.SetScope == playerRecordVariable.Scope && !setInfo.IsFull)
            {
                setId = setInfo.SetId;
                // Position is the count before the increment, so successive variables in one set
                // get 0, 1, 2; the increment claims the slot even if the caller never stores the
                // variable.
                setPosition = setInfo.NumVariablesInSet;
                setInfo.NumVariablesInSet++;
                return true;
            }
        }

        //If there are none, make a new set if we have room
        if (setInformation.Count < PlayerRecordManifestData.SETS_PER_RESERVATION)
        {
            // New set IDs run on from minSetId by the number of existing sets, so with minSetId 32
            // and three sets the new one is 35; at most 16 sets are created.
            PlayerRecordManifestSetInformation newSetInformation = new PlayerRecordManifestSetInformation((short)(minSetId + setInformation.Count), playerRecordVariable.DataType, playerRecordVariable.Scope);
            setId = newSetInformation.SetId;
            setPosition = newSetInformation.NumVariablesInSet;
            newSetInformation.NumVariablesInSet++;
            setInformation.Add(newSetInformation);
            return true;
        }

        //No space, not in a set
        setId = 0;
        setPosition = 0;
        return false;
    }

    public void PurgeMissingEntries()
    {
        
    }
}
