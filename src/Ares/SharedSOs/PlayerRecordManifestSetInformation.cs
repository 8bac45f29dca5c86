/*
 * Records one set inside a reservation: its ID, the single data type and scope all its variables
 * share, and how many variables it holds, from which it reports whether the set has reached its
 * capacity.
 */
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

[System.Serializable]
public sealed class PlayerRecordManifestSetInformation
{
    [SerializeField]
    private short setId;
    public short SetId => setId;

    [SerializeField]
    private PlayerRecordVariableDataType setDataType;
    public PlayerRecordVariableDataType SetDataType => setDataType;

    [SerializeField]
    private PlayerRecordVariableScope setScope;
    public PlayerRecordVariableScope SetScope => setScope;

    [SerializeField]
    private int numVariablesInSet;
    public int NumVariablesInSet
    {
        get => numVariablesInSet;
        set => EditorOnlySetter.Set(ref numVariablesInSet, value);
    }

    /// <summary>
    /// Compares the count with the per-type limit from PlayerRecordManifestData, so an integer set
    /// is full at 16 and a bool set at 512; any other type never reports full.
    /// </summary>
    public bool IsFull
    {
        get
        {
            switch (setDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return numVariablesInSet >= PlayerRecordManifestData.MAX_BOOL_VARIABLES_PER_SET;
                case PlayerRecordVariableDataType.Byte:
                    return numVariablesInSet >= PlayerRecordManifestData.MAX_BYTE_VARIABLES_PER_SET;
                case PlayerRecordVariableDataType.Integer:
                    return numVariablesInSet >= PlayerRecordManifestData.MAX_INTEGER_VARIABLES_PER_SET;
                default:
                    return false;
            }
        }
    }

    public PlayerRecordManifestSetInformation(){}
    /// <summary>
    /// New sets always start empty; the parameterless constructor leaves every field at its
    /// default.
    /// </summary>
    public PlayerRecordManifestSetInformation(short setSetId, PlayerRecordVariableDataType setSetDataType, PlayerRecordVariableScope setSetScope)
    {
        setId = setSetId;
        setDataType = setSetDataType;
        setScope = setSetScope;
        numVariablesInSet = 0;
    }
}
