/*
 * Picks a random point on the navigation mesh inside a ring around a centre, within an arc, by
 * trying up to 30 candidates. Each candidate is snapped to the nearest navmesh point. It is
 * rejected if the snap leaves the ring, or, when requested, if any collider overlaps a circle of
 * collisionRadius there. A local function captures the angle and current position, so each
 * rejection advances the angle before drawing a new distance. If no attempt passes, a warning is
 * logged and the centre is returned without checks.
 */
using System.Collections.Generic;
using FixedPointy;
namespace LansaLix.Ares
{
    public static class RandomPositionHelper
    {
        public static FixVec2 RandomNavigablePointInCircle(string contextNameForLogging, FixVec2 center, Fix minRadius, Fix maxRadius,
            Fix collisionRadius, RNG rng, WorldStatePhysics.IReadonly physicsRo, Navigation.WorldStateNavigation.IReadonly navigationRo, bool tryCenterFirst = false, int minArc = 0, int maxArc = 360)
        {
            // Same search with the collider check turned on.
            return RandomNavigablePointInCircle(contextNameForLogging, center, minRadius, maxRadius,
                collisionRadius, true, rng, physicsRo, navigationRo, tryCenterFirst, minArc, maxArc);
        }
        
        public static FixVec2 RandomNavigablePointInCircle(string contextNameForLogging, FixVec2 center, Fix minRadius, Fix maxRadius,
            Fix collisionRadius, bool doColliderCheck, RNG rng, WorldStatePhysics.IReadonly physicsRo, Navigation.WorldStateNavigation.IReadonly navigationRo, bool tryCenterFirst = false, int minArc = 0, int maxArc = 360)
        {
            // With tryCenterFirst the first candidate is the centre itself, and the angle starts
            // at minArc so later candidates sweep up from there.
            Fix angle = tryCenterFirst ? minArc : rng.Next(minArc, maxArc);
            FixVec2 randomPosition = tryCenterFirst ? center : GetNewRandomPosition();
            
            // Steps the angle forward by 10 to 20 instead of redrawing it, so successive
            // candidates fan around the arc. Past maxArc it wraps to minArc plus a small random
            // offset: with minArc 0, maxArc 360 and angle 350, a step of 15 gives 365, which wraps
            // to near 0.
            FixVec2 GetNewRandomPosition()
            {
                angle += (Fix)rng.Next(10, 20);
                if (angle > maxArc)
                {
                    angle = minArc + rng.Next(0, 5);
                }
            
                // The distance is minRadius plus a random share of the ring width, so the
                // unsnapped candidate starts inside the ring.
                var distance = (rng.NextFix() * (maxRadius - minRadius)) + minRadius;
                Fix xPos = FixMath.Cos(angle) * distance;
                Fix yPos = FixMath.Sin(angle) * distance;
                randomPosition = center + new FixVec2(xPos, yPos);
                return randomPosition;
            }

            bool foundValidPosition = false;
            for (var attempts = 0; attempts < 30; attempts++) // Attempt to find a random position until we find an appropriate one.
            {
                FixVec2 outClosestValidPosition;
                if (!navigationRo.GetClosestPointOnNavMesh(randomPosition, extent: Fix.Zero, out outClosestValidPosition))
                {
                    randomPosition = GetNewRandomPosition();
                    continue;
                }

                // The snapped point replaces the candidate, so the checks below test where the
                // point actually lands.
                randomPosition = outClosestValidPosition;

                // Snapping can move the point out of the ring, so the distance is checked again.
                // The magnitude is compared directly against the radii.
                Fix distanceSquared = (randomPosition - center).GetMagnitude();
                if (distanceSquared < minRadius || distanceSquared > maxRadius) // Ensure we are within our radius range
                {
                    randomPosition = GetNewRandomPosition();
                    continue;
                }
            
                if (doColliderCheck)
                {
                    // A fresh list is used per attempt, so hits from an earlier candidate cannot
                    // reject this one.
                    List<EntityHandle> colliders = new List<EntityHandle>();
                    physicsRo.OverlapSphereCollision2D(randomPosition, collisionRadius, colliders);
                    if (colliders.Count > 0)
                    {
                        randomPosition = GetNewRandomPosition();
                        continue;
                    }
                }

                foundValidPosition = true;
                break;
            }

            if (foundValidPosition)
            {
                return randomPosition;
            }
            
            Log.Warning(LogGroups.Gameplay, $"Failed to find a valid random spawn position - {contextNameForLogging}");
            // This fallback has passed neither the navmesh check nor the collider check.
            return center;
        }
    }
}
