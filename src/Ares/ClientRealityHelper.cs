using FixedPointy;

namespace LansaLix.Ares
{
    /// <summary>
    /// Placement helpers kept from the older spawn code.
    /// </summary>
    public static class ClientRealityHelper
    {
        /// <summary>
        /// A point around center in the direction angleDegrees, at minRange plus distanceMultiplier
        /// of the way from minRange to maxRange. Angles are in degrees, as FixMath takes them.
        /// inNav asked the old code for a point on the navigation mesh; this static helper has no
        /// navigation to query, and its caller passes false.
        /// </summary>
        public static FixVec2 World_OLD_SpawnPoint(FixVec2 center, Fix minRange, Fix maxRange, Fix angleDegrees, Fix distanceMultiplier, bool inNav)
        {
            Fix distance = minRange + (maxRange - minRange) * distanceMultiplier;
            FixVec2 direction = new FixVec2(FixMath.Cos(angleDegrees), FixMath.Sin(angleDegrees));
            return center + direction * distance;
        }
    }
}
