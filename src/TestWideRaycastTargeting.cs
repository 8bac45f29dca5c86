/*
 * Each frame, draws a debug picture, in fixed-point math, of a wide straight ability meeting a
 * round target unit. Update reads five scene handles and snaps them through a fixed-point round
 * trip. It then keeps the width handle perpendicular to the ability direction and draws markers,
 * the width segment and the unit circle. Last, it outlines the distance that
 * TargetSelector.DistanceCircleToLineSegment reports. DebugDrawCircle reads the sine and cosine
 * table that the static constructor fills before any instance exists.
 */
using System;
using FixedPointy;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
    public sealed class TestWideRaycastTargeting : MonoBehaviour
    {
        [SerializeField] private GameObject abilityOriginSelector;
        [SerializeField] private GameObject abilityTargetPosSelector;
        [SerializeField] private GameObject abilityTargetWidthSelector;
        [SerializeField] private GameObject targetUnitOriginSelector;
        [SerializeField] private GameObject targetUnitRadiusSelector;

        private const int circleSegmentCount = 64;
        /// <summary>
        /// Interleaved cosine and sine pairs, one pair per segment: entry i*2 holds the cosine and
        /// entry i*2+1 the sine of angle i*360/64.
        /// </summary>
        private static readonly Fix[] circleTable = new Fix[circleSegmentCount * 2];
        
        private static readonly Color orange = Color.Lerp(Color.yellow, Color.red, 0.5f);

        /// <summary>
        /// Local positions recorded at the last width correction; Update compares them with the
        /// current local positions to detect that a handle was moved.
        /// </summary>
        private Vector3 abilityTargetPosSelectorBackupRelativePos;
        private Vector3 abilityTargetWidthSelectorBackupRelativePos;

        static TestWideRaycastTargeting()
        {
            for (int i = 0; i < circleSegmentCount; ++i)
            {
                // The angle step is 360/64 = 5.625, so i = 16 gives angle 90 and i = 32 gives
                // angle 180.
                circleTable[i * 2 + 0] = FixedPointy.FixMath.Cos((FixedPointy.Fix)(i * 360) / new FixedPointy.Fix((float)circleSegmentCount));
                circleTable[i * 2 + 1] = FixedPointy.FixMath.Sin((FixedPointy.Fix)(i * 360) / new FixedPointy.Fix((float)circleSegmentCount));
            }
        }

        private void Start()
        {
            // Adding Vector3.up makes the stored value differ from the current local position, so
            // the width correction in Update runs on the first frame.
            abilityTargetPosSelectorBackupRelativePos = abilityTargetPosSelector.transform.localPosition + Vector3.up;
            abilityTargetWidthSelectorBackupRelativePos = targetUnitRadiusSelector.transform.localPosition + Vector3.up;
        }

        private void Update()
        {
            FixedPointy.FixVec2 abilityOrigin = abilityOriginSelector.transform.position.ToFixVec2();
            FixedPointy.FixVec2 abilityTargetPos = abilityTargetPosSelector.transform.position.ToFixVec2();
            FixedPointy.FixVec2 abilityTargetWidth = abilityTargetWidthSelector.transform.position.ToFixVec2();
            FixedPointy.FixVec2 targetUnitPos = targetUnitOriginSelector.transform.position.ToFixVec2();
            FixedPointy.FixVec2 targetUnitRadius = targetUnitRadiusSelector.transform.position.ToFixVec2();
            
            // Snap the positions to integers for snappyness
            abilityOriginSelector.transform.position = abilityOrigin.FixVec2ToVector3();
            // Reading back after the write keeps the fixed-point values equal to what the scene
            // now shows.
            abilityOrigin = abilityOriginSelector.transform.position.ToFixVec2();
            abilityTargetPosSelector.transform.position = abilityTargetPos.FixVec2ToVector3();
            abilityTargetPos = abilityTargetPosSelector.transform.position.ToFixVec2();
            abilityTargetWidthSelector.transform.position = abilityTargetWidth.FixVec2ToVector3();
            abilityTargetWidth = abilityTargetWidthSelector.transform.position.ToFixVec2();
            targetUnitOriginSelector.transform.position = targetUnitPos.FixVec2ToVector3();
            targetUnitPos = targetUnitOriginSelector.transform.position.ToFixVec2();
            targetUnitRadiusSelector.transform.position = targetUnitRadius.FixVec2ToVector3();
            targetUnitRadius = targetUnitRadiusSelector.transform.position.ToFixVec2();

            // Unit direction from the origin toward the target; its clockwise perpendicular is the
            // axis along which the width is kept.
            FixedPointy.FixVec2 abilityFwd = (abilityTargetPos - abilityOrigin).Normalize();
            FixedPointy.FixVec2 abilityFwdOrthocw = abilityFwd.GetOrthoCW();

            // Do a correction of the width on updates
            if (abilityTargetPosSelectorBackupRelativePos != abilityTargetPosSelector.transform.localPosition ||
                abilityTargetWidthSelectorBackupRelativePos != abilityTargetWidthSelector.transform.localPosition)
            {
                FixedPointy.FixVec2 abilityWidthDir = abilityFwdOrthocw;
                // Projects the width handle's local position onto the perpendicular axis: with
                // axis (1,0) and local position (3,2) the result is (3,0), which removes any part
                // along the ability direction.
                abilityTargetWidthSelector.transform.localPosition = (abilityWidthDir * abilityWidthDir.Dot(abilityTargetWidthSelector.transform.localPosition.ToFixVec2())).FixVec2ToVector3();
                abilityTargetWidth = abilityTargetWidthSelector.transform.position.ToFixVec2();

                // Storing the corrected positions means the projection runs again only after a
                // handle is moved.
                abilityTargetPosSelectorBackupRelativePos = abilityTargetPosSelector.transform.localPosition;
                abilityTargetWidthSelectorBackupRelativePos = abilityTargetWidthSelector.transform.localPosition;
            }
            
            FixedPointy.Fix equalContourRadius = FixedPointy.Fix.Ratio(1, 32);
            DebugDrawCircle(abilityOrigin, equalContourRadius, color: orange);
            DebugDrawCircle(abilityTargetPos, equalContourRadius, color: orange);
            DebugDrawCircle(abilityTargetWidth, equalContourRadius, color: Color.yellow);
            DebugDrawCircle(targetUnitPos, equalContourRadius, color: Color.blue);
            DebugDrawCircle(targetUnitRadius, equalContourRadius, color: Color.blue);

            // Mirror of the width point through the origin, 2*origin - width: origin (1,1) and
            // width (3,1) give (-1,1), so segment E to F spans the full width centred on the
            // origin.
            FixedPointy.FixVec2 abilityOriginReverse = abilityOrigin - (abilityTargetWidth - abilityOrigin);
            Debug.DrawLine(abilityOrigin.FixVec2ToVector3(), abilityTargetPos.FixVec2ToVector3(), color: orange);
            Debug.DrawLine(abilityTargetWidth.FixVec2ToVector3(), abilityOriginReverse.FixVec2ToVector3(), color: Color.yellow);

            // The radius is the radius handle's distance from its parent's origin, taken from its
            // local position.
            FixedPointy.Fix targetUnitRadiusValue = new FixedPointy.Fix(targetUnitRadiusSelector.transform.localPosition.magnitude);
            DebugDrawCircle(targetUnitPos, targetUnitRadiusValue);

            FixedPointy.FixVec2 segmentE = abilityTargetWidth;
            FixedPointy.FixVec2 segmentF = abilityOriginReverse;

            FixedPointy.Fix contourDistDir =
                TargetSelector.DistanceCircleToLineSegment(targetUnitPos, targetUnitRadiusValue, segmentE, segmentF);

            // Round caps of radius contourDistDir at both segment ends; the two lines below shift
            // the segment forward and back by the same distance along abilityFwd to close the
            // outline.
            DebugDrawCircle(segmentE, contourDistDir, color: Color.cyan);
            DebugDrawCircle(segmentF, contourDistDir, color: Color.cyan);

            Debug.DrawLine((segmentE + abilityFwd * contourDistDir).FixVec2ToVector3(), (segmentF + abilityFwd * contourDistDir).FixVec2ToVector3(), color: Color.cyan);
            Debug.DrawLine((segmentE - abilityFwd * contourDistDir).FixVec2ToVector3(), (segmentF - abilityFwd * contourDistDir).FixVec2ToVector3(), color: Color.cyan);
        }

        private static void DebugDrawCircle(FixedPointy.FixVec2 origin, FixedPointy.Fix radius, Color? color = null)
        {
            // When no colour is given the circle draws white, as the target unit circle does.
            color ??= Color.white;
            
            // The loop starts at 1 so each step joins table point i-1 to point i, which draws 63
            // segments.
            for (int i = 1; i < circleSegmentCount; ++i)
            {
                Debug.DrawLine((origin + new FixedPointy.FixVec2(circleTable[(i - 1) * 2] * radius, circleTable[(i - 1) * 2 + 1] * radius)).FixVec2ToVector3(),
                    (origin + new FixedPointy.FixVec2(circleTable[i * 2] * radius, circleTable[i * 2 + 1] * radius)).FixVec2ToVector3(), 
                    color: color.Value);
            }
        }
    }
}
