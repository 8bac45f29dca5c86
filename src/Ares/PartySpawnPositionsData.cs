/*
 * Maps a party size from one to four, and a unit's index in the party, to a fixed-point 2D spawn
 * offset. The serialized list is indexed by party size minus one, and each inner list holds one
 * offset per party slot. TryGetPartyUnitSpawnPositionOffset checks both inputs and the list's
 * shape before reading from it.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "PartySpawnPositionsData", menuName = "Artemis/PartySpawnPositionsData")]
    public sealed class PartySpawnPositionsData : ScriptableObject
    {
        /// <summary>
        /// The initializer only fills a newly created asset: one unit at the origin, two units left
        /// and right, three units with one above and two mirrored below, and four units on the
        /// corners (±1, ±1). Saved asset data replaces these values.
        /// </summary>
        [SerializeField]
        private List<GenericSerializedListData<FixVec2>> partyCountToSpawnPositionOffsetsMap = new()
        {
            new(new List<FixVec2>()
            {
                FixVec2.Zero
            }),
            new (new List<FixVec2>()
            {
                -FixVec2.UnitX,
                FixVec2.UnitX
            }),
            new(new List<FixVec2>()
            {
                FixVec2.UnitY,
                -FixVec2.UnitX * FixMath.Cos(30) + -FixVec2.UnitY * FixMath.Sin(30),
                FixVec2.UnitX * FixMath.Cos(30) + -FixVec2.UnitY * FixMath.Sin(30)
            }),
            new(new List<FixVec2>()
            {
                -FixVec2.UnitX + FixVec2.UnitY,
                FixVec2.UnitX + FixVec2.UnitY,
                -FixVec2.UnitX + -FixVec2.UnitY,
                FixVec2.UnitX + -FixVec2.UnitY
            })
        };

        public bool TryGetPartyUnitSpawnPositionOffset(int partySize, int unitPartyIndex, out FixVec2 value)
        {
            // Set first so every failing path hands back FixVec2.Zero along with false.
            value = FixVec2.Zero;

            if(partySize < 1 || partySize > 4)
            {
                Log.Assert(LogGroups.Gameplay, false, "Expected partySize to be valid");
                return false;
            }

            if(unitPartyIndex < 0 || unitPartyIndex >= partySize)
            {
                Log.Assert(LogGroups.Gameplay, false, "Expected unitPartyIndex to be valid");
                return false;
            }

            // Checks the data after the arguments: the outer list needs all four size entries, and
            // the inner list for this size needs an entry at unitPartyIndex. A failure here is
            // logged to the GameData group, not to Gameplay.
            if(partyCountToSpawnPositionOffsetsMap.Count < 4 || partyCountToSpawnPositionOffsetsMap[partySize - 1].Count <= unitPartyIndex)
            {
                Log.Assert(LogGroups.GameData, false, "Expected partyCountToSpawnPositionOffsetMap to be correctly configured. Game data is broken");
                return false;
            }

            // For partySize 3 and unitPartyIndex 1 this reads map[2][1], the second of the three
            // offsets.
            value = partyCountToSpawnPositionOffsetsMap[partySize - 1][unitPartyIndex];
            return true;
        }
    }
}
