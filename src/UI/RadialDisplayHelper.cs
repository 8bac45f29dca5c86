/*
 * Lays out UI elements on a circle and maps a stick direction to one of them. Placement puts
 * element 0 at the top and goes clockwise. Stick selection finds the slice the stick points into,
 * counting counter-clockwise from the right, then remaps that slice to the layout's index. Both
 * split the full turn into equal slices by element count and refuse an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.UI
{
    public static class RadialDisplayHelper
    {
        /// <summary>
        /// https://en.wikipedia.org/wiki/Unit_circle
        /// </summary>
        public const float UnitCircleRadius = 2f * Mathf.PI;
        /// <summary>
        /// A quarter turn, used to move slot zero from the right-hand side to the top.
        /// </summary>
        public const float UnitCircleQuarterOffset = Mathf.PI / 2;
        
        public static T GetSelectedStickInput<T>(IReadOnlyList<T> entries, Vector2 v2, RectTransform indicatorRt, float indicatorRadius)
            where T : class
        {
            if (entries.Count <= 0)
            {
                Log.Warning(LogGroups.UI,"Cannot handle left-stick input for 0 elements as that would result in DivideByZero");
                return null;
            }

            float radiiSliceAngle = UnitCircleRadius / (entries.Count);
            // Dead zone: when both axes are under 0.25 nothing is selected and the indicator is
            // left where it was.
            if (Mathf.Abs(v2.x) < 0.25f && Mathf.Abs(v2.y) < 0.25f)
            {
                // choose no zone.
                return null;
            }

            float radian = Mathf.Atan2(v2.y, v2.x);
            // Atan2 gives an angle from −π to π; adding a full turn and taking the remainder maps
            // it to 0..2π, so −π/2 becomes 3π/2.
            float positiveRad = (radian + UnitCircleRadius) % UnitCircleRadius;
            
            // The indicator follows the exact stick angle on a circle of indicatorRadius, not the
            // centre of the chosen slice.
            indicatorRt.localPosition = new Vector3(Mathf.Cos(radian) * indicatorRadius, Mathf.Sin(radian) * indicatorRadius);

            int indexIntersecting = -1;
            for (int i = 0; i < entries.Count; i++)
            {
                float targetRad = i * radiiSliceAngle;
                float lowerBound = targetRad - (radiiSliceAngle / 2f);
                float upperBound = targetRad + (radiiSliceAngle / 2f);

                bool intersecting = false;
                // Only slice 0 has a negative lower bound, because it straddles the positive x
                // axis, so it is tested against the signed angle. With 4 entries it spans −π/4 to
                // π/4. The bounds are strict, so an angle exactly on a boundary selects nothing.
                if (lowerBound < 0f)
                {
                    if (radian < upperBound && radian > lowerBound)
                    {
                        intersecting = true;
                    }
                }
                else
                {
                    if (positiveRad < upperBound && positiveRad > lowerBound)
                    {
                        intersecting = true;
                    }
                }

                if (intersecting)
                {
                    indexIntersecting = i;
                    break;
                }
            }

            if (indexIntersecting != -1)
            {
                // layout component will attempt to place left base option as left anchor instead, keeping in sync with it.
                int indexOffset = Mathf.CeilToInt(entries.Count / 4f);
                // Converts the counter-clockwise slice to the layout's clockwise-from-top index.
                // With 4 entries the offset is 1: the right slice 0 gives |(0−5)%4| = 1 and the
                // top slice 1 gives |(1−5)%4| = 0, matching the elements placed there.
                indexIntersecting = Mathf.Abs((indexIntersecting - (entries.Count + indexOffset)) % entries.Count);
                
                if (indexIntersecting >= 0 && indexIntersecting < entries.Count)
                {
                    return entries[indexIntersecting];
                }
            }

            return null;
        }

        public static void PositionElementsRadially(IReadOnlyList<Transform> transforms, float radius, bool rotateElements = false)
        {
            if (transforms.Count <= 0)
            {
                Log.Warning(LogGroups.UI,"Cannot position 0 elements radially as that would result in DivideByZero");
                return;
            }
            
            float radiiSliceAngle = UnitCircleRadius / (transforms.Count);
            for (int i = 0; i < transforms.Count; i++)
            {
                // Element 0 sits at π/2 (the top) and each later element is one slice further
                // clockwise.
                float targetRad = -i * radiiSliceAngle + UnitCircleQuarterOffset;
                Vector3 targetPos = Vector3.zero;
                
                // Positions are rounded to whole units.
                targetPos.x = Mathf.Round(Mathf.Cos(targetRad) * radius);
                targetPos.y = Mathf.Round(Mathf.Sin(targetRad) * radius);
                transforms[i].localPosition = targetPos;

                if (rotateElements)
                {
                    // The top element gets no rotation, and each later one is turned by its
                    // clockwise offset in degrees; with 4 elements, element 1 gets −90°.
                    transforms[i].localEulerAngles =
                        new Vector3(0, 0, (targetRad - UnitCircleQuarterOffset) * 180 / Mathf.PI);
                }
            }
        }
    }
}
