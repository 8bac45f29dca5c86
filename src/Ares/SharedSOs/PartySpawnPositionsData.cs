/*
 * Gives each party member a fixed-point spawn offset that depends on party size, for parties of
 * one to four. The serialized list is indexed by party size minus one. Its defaults place one unit
 * at the origin, two on either side along X, three on a triangle with one point straight up, and
 * four on the corners of a square.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(fileName = "PartySpawnPositionsData", menuName = "Artemis/PartySpawnPositionsData")]
    public sealed class PartySpawnPositionsData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        // partyCount - 1 ==> listIdx for partyCountToSpawnPositionOffsetsMap access 
        [SerializeField] List<GenericSerializedListData<FixVec2>> partyCountToSpawnPositionOffsetsMap = new List<GenericSerializedListData<FixVec2>>()
        {
            new GenericSerializedListData<FixVec2>(new List<FixVec2>() { FixVec2.Zero }),

            new GenericSerializedListData<FixVec2>(new List<FixVec2>() { -FixVec2.UnitX, FixVec2.UnitX }),

            new GenericSerializedListData<FixVec2>(new List<FixVec2>() { FixVec2.UnitY, -FixVec2.UnitX * FixMath.Cos((Fix)30) + -FixVec2.UnitY * FixMath.Sin((Fix)30), FixVec2.UnitX * FixMath.Cos((Fix)30) + -FixVec2.UnitY * FixMath.Sin((Fix)30) }),

            new GenericSerializedListData<FixVec2>(new List<FixVec2>() { -FixVec2.UnitX + FixVec2.UnitY, FixVec2.UnitX + FixVec2.UnitY, -FixVec2.UnitX + -FixVec2.UnitY, FixVec2.UnitX + -FixVec2.UnitY })
        };

        public bool TryGetPartyUnitSpawnPositionOffset(int partySize, int unitPartyIndex, out FixVec2 value)
        {
            // Set first so that every false return leaves value at zero.
            value = FixVec2.Zero;

            // Sizes outside 1 to 4 fail before the list is touched, so partySize - 1 is never
            // negative or past the four default rows.
            if ( !(partySize >= 1 && partySize <= 4) )
            {
                Log.Assert(LogGroups.Gameplay, false, "Expected partySize to be valid");
                return false;
            }

            if ( !(unitPartyIndex >= 0 && unitPartyIndex < partySize) )
            {
                Log.Assert(LogGroups.Gameplay, false, "Expected unitPartyIndex to be valid");
                return false;
            }

            // Requires all four rows even though only row partySize - 1 is read, and requires that
            // row to have an entry at this index. For example, partySize 3 with index 2 needs row
            // 2 to hold at least 3 offsets.
            if ( !(partyCountToSpawnPositionOffsetsMap.Count >= 4 && partyCountToSpawnPositionOffsetsMap[partySize - 1].Count > unitPartyIndex) )
            {
                Log.Assert(LogGroups.GameData, false, "Expected partyCountToSpawnPositionOffsetMap to be correctly configured. Game data is broken");
                return false;
            }
            
            value = partyCountToSpawnPositionOffsetsMap[partySize - 1][unitPartyIndex];
            return true;
        }
    }
}
