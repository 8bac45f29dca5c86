/*
 * Maps a party size to a life-point count by scanning a serialized list of PartyLifePoints rows
 * and returning the count from the first row whose size matches.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class LifePointsData
    {
        [ SerializeField ] private List< PartyLifePoints > partyLifePointsList= new List< PartyLifePoints >();
        public int GetLifePoints( int partySize )
        {
            foreach ( var lifePoints in partyLifePointsList )
            {
                if ( lifePoints.GetPartySize() == partySize )
                {
                    return lifePoints.GetLifePoints();
                }
            }
            // Reached when no row matches, for example size 5 when rows cover only 1 to 4, so
            // callers get 0 rather than an error.
            return 0;
        }
    }
}
