/*
 * One row of the party-size to life-points table that LifePointsData scans; defaults are a party
 * of 1 with 3 life points.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PartyLifePoints
    {
        [ SerializeField ] private int partySize = 1;
        [ SerializeField ] private int lifePoints = 3;

        public int GetPartySize() { return partySize; }
        public int GetLifePoints() { return lifePoints; }
    }
}
