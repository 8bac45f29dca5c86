/*
 * Keeps the manifest of player record reservations, each a named block of set IDs holding
 * variables, and answers questions about it: name lookup, the next free set ID after every
 * reservation, storage size estimates and the scope of a given set. Set capacity is derived from a
 * fixed 64-byte budget per set, and each reservation may hold up to 16 sets.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class PlayerRecordManifestData : BaseData
{
    [SerializeField]
    private List<PlayerRecordManifestSetReservation> reservations = new List<PlayerRecordManifestSetReservation>();

    public const int MAX_BYTES_PER_SET = 64;
    /// <summary>
    /// Capacity per set follows from the 64-byte budget: 512 bools at one bit each, 16 integers at
    /// four bytes each, and 64 bytes at one byte each.
    /// </summary>
    public const int MAX_BOOL_VARIABLES_PER_SET = MAX_BYTES_PER_SET * 8;
    public const int MAX_INTEGER_VARIABLES_PER_SET = MAX_BYTES_PER_SET / sizeof(int);
    public const int MAX_BYTE_VARIABLES_PER_SET = MAX_BYTES_PER_SET / sizeof(byte);

    public const int SETS_PER_RESERVATION = 16;

    public IEnumerable<PlayerRecordManifestSetReservation> Reservations => reservations;

    public void AddNewReservation(string name)
    {
    }

    /// <summary>
    /// Returns one past the largest MaxSetId across all reservations; with none, or only
    /// non-positive maxima, the result is 1, and maxima of 15 and 31 give 32.
    /// </summary>
    public short NextAvailableReservation()
    {
        short rv = 0;
        foreach (var reservation in reservations)
        {
            rv = reservation.MaxSetId > rv ? reservation.MaxSetId : rv;
        }
        return (short)(rv + 1);
    }

    public bool TryAddVariableToReservation(PlayerRecordVariableData playerRecordVariable, string reservationName)
    {
        Log.Error(LogGroups.Tools, $"Could not find a reservation named {reservationName}. Make a new reservation or reclaim an old one.");
        return false;
    }

    /// <summary>
    /// Matches names case-insensitively by lowercasing both sides and returns the first hit; a null
    /// name throws once any reservation is compared.
    /// </summary>
    public bool TryGetReservation(string name, out PlayerRecordManifestSetReservation result)
    {
        foreach (var playerRecordReservation in reservations)
        {
            if (playerRecordReservation.Name.ToLower() == name.ToLower())
            {
                result = playerRecordReservation;
                return true;
            }
        }
        result = null;
        return false;
    }

    public bool ReservationExists(string name)
    {
        foreach (var playerRecordReservation in reservations)
        {
            if (playerRecordReservation.Name.ToLower() == name.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sums bits for every non-deprecated variable by type (bool 1, byte 8, integer 32), skips
    /// other types, then divides by 8 with truncation, so three bools and one integer give 35 bits
    /// and 4 bytes.
    /// </summary>
    public int EstimateActiveVariableBytes()
    {
        int rawBitsPerFilePlayer = 0;

        foreach (PlayerRecordManifestSetReservation reservation in reservations)
        {
            foreach (PlayerRecordVariableData playerRecord in reservation.PlayerRecordVariables.Where(x => !x.Deprecated))
            {
                switch (playerRecord.DataType)
                {
                    case PlayerRecordVariableDataType.Bool:
                        rawBitsPerFilePlayer += 1;
                        break;
                    case PlayerRecordVariableDataType.Byte:
                        rawBitsPerFilePlayer += 8;
                        break;
                    case PlayerRecordVariableDataType.Integer:
                        rawBitsPerFilePlayer += 32;
                        break;
                    default:
                        continue;
                }
            }
        }
        return (rawBitsPerFilePlayer / 8);
    }

    /// <summary>
    /// Same tally as EstimateActiveVariableBytes but over deprecated variables only.
    /// </summary>
    public int EstimateObsoleteVariableBytes()
    {
        int rawBitsPerFilePlayer = 0;

        foreach (PlayerRecordManifestSetReservation reservation in reservations)
        {
            foreach (PlayerRecordVariableData playerRecord in reservation.PlayerRecordVariables.Where(x => x.Deprecated))
            {
                switch (playerRecord.DataType)
                {
                    case PlayerRecordVariableDataType.Bool:
                        rawBitsPerFilePlayer += 1;
                        break;
                    case PlayerRecordVariableDataType.Byte:
                        rawBitsPerFilePlayer += 8;
                        break;
                    case PlayerRecordVariableDataType.Integer:
                        rawBitsPerFilePlayer += 32;
                        break;
                    default:
                        continue;
                }
            }
        }
        return (rawBitsPerFilePlayer / 8);
    }

    /// <summary>
    /// Adds a flat 10 bytes for each set in every reservation, so two reservations with 3 and 5
    /// sets give 80.
    /// </summary>
    public int EstimateOverheadBytes()
    {
        int rawBytesPerFilePlayer = 0;

        foreach (PlayerRecordManifestSetReservation reservation in reservations)
        {
            foreach (PlayerRecordManifestSetInformation setInformation in reservation.SetInformation)
            {
                rawBytesPerFilePlayer += 10;
            }
        }

        return rawBytesPerFilePlayer;
    }

    /// <summary>
    /// Searches every reservation's sets for the ID and returns its scope; an unknown ID logs an
    /// error and falls back to Character scope rather than failing.
    /// </summary>
    public PlayerRecordVariableScope ScopeForSet(int setId)
    {
        foreach (var reservation in reservations)
        {
            foreach (var setInfo in reservation.SetInformation)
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
