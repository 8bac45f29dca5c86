/*
 * Assigns player record variables to storage slots inside one named reservation, whose sets are
 * numbered from MinSetId. Each set holds variables of a single data type and scope, and counts how
 * many slots it has handed out. A variable takes the next slot in the first matching set that is
 * not full. If none fits and the reservation has fewer than 16 sets, a new set is opened. The
 * chosen set id and position are written back onto the variable, and PlayerRecordVariableData
 * treats any non-zero set id as locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class PlayerRecordManifestSetReservation
    {
        [SerializeField]
        private string name = string.Empty;
        [SerializeField]
        private short minSetId = 0;
        [SerializeField]
        private short maxSetId = 0;
        [SerializeField]
        private List<PlayerRecordManifestSetInformation> setInformation = new();
        [SerializeField]
        private List<PlayerRecordVariableData> playerRecordVariables = new();

        public string Name => this.name;
        public short MinSetId => this.minSetId;
        public short MaxSetId => this.maxSetId;

        public IReadOnlyList<PlayerRecordManifestSetInformation> SetInformation => this.setInformation;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordVariables => this.playerRecordVariables;

        /// <summary>
        /// Leaves every field at its declared default.
        /// </summary>
        public PlayerRecordManifestSetReservation()
        {
        }

        public PlayerRecordManifestSetReservation(string setName, short setMinSetId, short setMaxSetId)
        {
            this.name = setName;
            this.minSetId = setMinSetId;
            this.maxSetId = setMaxSetId;
        }

        /// <summary>
        /// Only when a slot is found does it stamp SetId and SetPosition on the variable and append
        /// it to this reservation's list; on failure the variable is left untouched. The slot
        /// lookup itself already asks the set to advance its count, so calling
        /// TryGetNextAvailableSetAndPosition on its own does the same to the set.
        /// </summary>
        public bool TryAddPlayerRecordVariable(PlayerRecordVariableData playerRecordVariable)
        {
            if (this.TryGetNextAvailableSetAndPosition(playerRecordVariable, out var setId, out var setPosition))
            {
                playerRecordVariable.SetId = setId;
                playerRecordVariable.SetPosition = setPosition;
                this.playerRecordVariables.Add(playerRecordVariable);
                return true;
            }
            return false;
        }

        public bool TryGetNextAvailableSetAndPosition(PlayerRecordVariableData playerRecordVariable, out short setId, out int setPosition)
        {
            // Reuses the first set in list order that has the same data type and scope and is not
            // full. The variable's position is the set's count before it is advanced, so positions
            // run 0, 1, 2 within a set.
            var set = this.setInformation.Find(x => x.SetDataType == playerRecordVariable.DataType && x.SetScope == playerRecordVariable.Scope && !x.IsFull);
            if (set != null)
            {
                setId = set.SetId;
                setPosition = set.NumVariablesInSet;
                set.NumVariablesInSet++;
                return true;
            }

            if (this.setInformation.Count < PlayerRecordManifestData.SETS_PER_RESERVATION)
            {
                // start a new set
                var newSet = new PlayerRecordManifestSetInformation((short)(this.minSetId + this.setInformation.Count), playerRecordVariable.DataType, playerRecordVariable.Scope);
                setId = newSet.SetId;
                setPosition = newSet.NumVariablesInSet;
                newSet.NumVariablesInSet++;
                this.setInformation.Add(newSet);
                return true;
            }

            // The reservation has no room: both outputs are zeroed, and a set id of 0 is also what
            // marks a variable as unassigned.
            setId = 0;
            setPosition = 0;
            return false;
        }

        public void PurgeMissingEntries()
        {
        }
    }
    
    [Serializable]
    public sealed class PlayerRecordManifestSetInformation
    {
        [SerializeField]
        private short setId = 0;
        [SerializeField]
        private PlayerRecordVariableDataType setDataType = PlayerRecordVariableDataType.Bool;
        [SerializeField]
        private PlayerRecordVariableScope setScope = PlayerRecordVariableScope.Character;
        [SerializeField]
        private int numVariablesInSet = 0;

        public short SetId => this.setId;
        public PlayerRecordVariableDataType SetDataType => this.setDataType;
        public PlayerRecordVariableScope SetScope => this.setScope;
        /// <summary>
        /// Writes go through EditorOnlySetter rather than assigning the field directly.
        /// </summary>
        public int NumVariablesInSet { get => numVariablesInSet; set => EditorOnlySetter.Set(ref this.numVariablesInSet, value); }

        /// <summary>
        /// Full once the count reaches 512 for bools, 64 for bytes or 16 for integers; any other
        /// data type is never reported full.
        /// </summary>
        public bool IsFull
        {
            get
            {
                switch (this.setDataType)
                {
                    case PlayerRecordVariableDataType.Bool:
                        return numVariablesInSet >= PlayerRecordManifestData.MAX_BOOL_VARIABLES_PER_SET;
                    case PlayerRecordVariableDataType.Byte:
                        return numVariablesInSet >= PlayerRecordManifestData.MAX_BYTE_VARIABLES_PER_SET;
                    case PlayerRecordVariableDataType.Integer:
                        return numVariablesInSet >= PlayerRecordManifestData.MAX_INTEGER_VARIABLES_PER_SET;
                }
                return false;
            }
        }

        public PlayerRecordManifestSetInformation()
        {
        }

        /// <summary>
        /// A new set starts empty, and its data type and scope cannot change afterwards because no
        /// setter exposes them.
        /// </summary>
        public PlayerRecordManifestSetInformation(short setSetId, PlayerRecordVariableDataType setSetDataType, PlayerRecordVariableScope setSetScope)
        {
            this.setId = setSetId;
            this.setDataType = setSetDataType;
            this.setScope = setSetScope;
            this.numVariablesInSet = 0;
        }
    }
}
