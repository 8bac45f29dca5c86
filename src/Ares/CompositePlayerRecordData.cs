/*
 * Stores three serialized groups of PlayerRecordCondition and exposes each through a read-only
 * property; the class only holds the groups and evaluates none of them itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public class CompositePlayerRecordData
{
    /// <summary>
    /// Each property returns its backing list typed as IReadOnlyList rather than a copy, so changes
    /// to the serialized list show through at once.
    /// </summary>
    public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhichMustAllBeTrue => playerRecordConditionsWhichMustAllBeTrue;
    public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhereOneMustBeTrue => playerRecordConditionsWhereOneMustBeTrue;
    public IReadOnlyList<PlayerRecordCondition> PlayerRecordConditionsWhereAllMustBeFalse => playerRecordConditionsWhereAllMustBeFalse;

    /// <summary>
    /// Each list starts empty, so a newly constructed instance never exposes a null group.
    /// </summary>
    [SerializeField]
    private List<PlayerRecordCondition> playerRecordConditionsWhichMustAllBeTrue = new List<PlayerRecordCondition>();

    [SerializeField]
    private List<PlayerRecordCondition> playerRecordConditionsWhereOneMustBeTrue = new List<PlayerRecordCondition>();

    [SerializeField]
    private List<PlayerRecordCondition> playerRecordConditionsWhereAllMustBeFalse = new List<PlayerRecordCondition>();
}
