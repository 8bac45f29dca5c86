/*
 * Keeps the list of named set reservations that divide player record storage into sets of up to 64
 * bytes each. It answers questions across them: the next free set id, lookups by name, the scope
 * of a set, and size estimates for active data, deprecated data and per-set overhead. Reservations
 * are found by a case-insensitive name comparison. Nothing here changes a reservation or its sets;
 * variables are assigned to sets on the reservation itself.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public sealed class PlayerRecordManifestData : BaseData
    {
        public const int MAX_BYTES_PER_SET = 64;
        /// <summary>
        /// 64 bytes give 512 bool variables, 16 integer variables and 64 byte variables per set; a
        /// set counts as full once it reaches the limit for its data type.
        /// </summary>
        public const int MAX_BOOL_VARIABLES_PER_SET = MAX_BYTES_PER_SET * 8;
        public const int MAX_INTEGER_VARIABLES_PER_SET = MAX_BYTES_PER_SET / sizeof(int);
        public const int MAX_BYTE_VARIABLES_PER_SET = MAX_BYTES_PER_SET / sizeof(byte);
        /// <summary>
        /// A reservation may hold at most this many sets, numbered upward from its MinSetId.
        /// </summary>
        public const int SETS_PER_RESERVATION = 16;

        [SerializeField]
        private List<PlayerRecordManifestSetReservation> reservations = new();

        public IEnumerable<PlayerRecordManifestSetReservation> Reservations => this.reservations;

        public void AddNewReservation(string name)
        {
        }

        /// <summary>
        /// Returns one past the highest MaxSetId among all reservations, so a fresh reservation's
        /// ids start after every existing range. With no reservations it returns 1; with maxima 15
        /// and 31 it returns 32.
        /// </summary>
        public short NextAvailableReservation()
        {
            var farthestSet = (short)0;
            foreach (PlayerRecordManifestSetReservation item in this.reservations)
            {
                farthestSet = item.MaxSetId > farthestSet ? item.MaxSetId : farthestSet;
            }

            return (short)(farthestSet + 1);
        }

        public bool TryAddVariableToReservation(PlayerRecordVariableData playerRecordVariable, string reservationName)
        {
            Log.Error(LogGroups.Tools, $"Could not find a reservation named {reservationName}. Make a new reservation or reclaim an old one.");
            return false;
        }

        /// <summary>
        /// Lowercases both names before comparing, so "Quests" and "quests" match. The first match
        /// in list order wins, and result is null on failure.
        /// </summary>
        public bool TryGetReservation(string name, out PlayerRecordManifestSetReservation result)
        {
            foreach (var item in this.reservations)
            {
                if (item.Name.ToLower() == name.ToLower())
                {
                    result = item;
                    return true;
                }
            }

            result = null;
            return false;
        }

        public bool ReservationExists(string name)
        {
            foreach (var item in this.reservations)
            {
                if (item.Name.ToLower() == name.ToLower())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums bits for each non-deprecated variable (1 per bool, 8 per byte, 32 per integer),
        /// then divides by 8 with truncation: three bools and one byte make 11 bits, reported as 1
        /// byte. Data types outside these three add nothing.
        /// </summary>
        public int EstimateActiveVariableBytes()
        {
            int activeBits = 0;
            foreach (var item in this.reservations)
            {
                foreach (var playerRecord in item.PlayerRecordVariables)
                {
                    if (playerRecord.Deprecated) continue;
                    switch (playerRecord.DataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            activeBits += 1;
                            continue;
                        case PlayerRecordVariableDataType.Byte:
                            activeBits += sizeof(byte) * 8;
                            continue;
                        case PlayerRecordVariableDataType.Integer:
                            activeBits += sizeof(int) * 8;
                            continue;
                    }
                }
            }
            return activeBits / 8;
        }

        /// <summary>
        /// Uses the same bit counting as EstimateActiveVariableBytes but over deprecated variables
        /// only, so together the two estimates cover every variable of the three known types.
        /// </summary>
        public int EstimateObsoleteVariableBytes()
        {
            int bits = 0;
            foreach (var item in this.reservations)
            {
                foreach (var playerRecord in item.PlayerRecordVariables)
                {
                    if (playerRecord.Deprecated == false) continue;
                    switch (playerRecord.DataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            bits += 1;
                            continue;
                        case PlayerRecordVariableDataType.Byte:
                            bits += sizeof(byte) * 8;
                            continue;
                        case PlayerRecordVariableDataType.Integer:
                            bits += sizeof(int) * 8;
                            continue;
                    }
                }
            }
            return bits / 8;
        }

        /// <summary>
        /// Charges 10 bytes per set (a short plus two ints), however many variables the set holds;
        /// three sets report 30 bytes.
        /// </summary>
        public int EstimateOverheadBytes()
        {
            int bytes = 0;
            foreach (var item in this.reservations)
            {
                foreach (var setInfo in item.SetInformation)
                {
                    // SetID, SetDataType, SetScope
                    bytes += sizeof(short) + sizeof(int) + sizeof(int);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Scans every set of every reservation for the id. An id found in no set is logged as an
        /// error and treated as Character scope, so callers always get a scope back.
        /// </summary>
        public PlayerRecordVariableScope ScopeForSet(int setId)
        {
            foreach (var item in this.reservations)
            {
                foreach (var setInfo in item.SetInformation)
                {
                    if (setId == setInfo.SetId)
                    {
                        return setInfo.SetScope;
                    }
                }
            }

            Log.Error(LogGroups.Gameplay, $"Trying to retrieve scope for set {setId} which doesn't exist in the manifest.");
            return PlayerRecordVariableScope.Character;
        }
    }
}
