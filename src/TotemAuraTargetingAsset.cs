/*
 * Builds three meshes sized to an ability's maximum range and hands each one, tagged with the
 * ability id, to its TargetAsset. These are a thin outer ring at the range edge, a thin ring
 * pulled inward by innerRingOffset, and a filled disc out to the range. All three share one
 * segment count, which comes from segmentFidelity. AddAssets exposes the same three assets to a
 * caller's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    public class TotemAuraTargetingAsset : MonoBehaviour
    {
        [SerializeField]
        [AssertNotNull]
        private TargetAsset dashedLine;

        [SerializeField]
        [AssertNotNull]
        private TargetAsset outerRing;

        [SerializeField]
        [AssertNotNull]
        private TargetAsset gradient;

        [SerializeField]
        private float lineWidth = 0.05f;

        [SerializeField]
        private float innerRingOffset = 0.5f;

        [SerializeField]
        private int segmentFidelity = 5;

        public void AddAssets(List<TargetAsset> targetAssets)
        {
            targetAssets.Add(dashedLine);
            targetAssets.Add(outerRing);
            targetAssets.Add(gradient);
        }

        public void CreateTargetingAssets(string abilityId, float setMaxRange)
        {
            // Uses integer division with a floor of 1: fidelity 5 gives 72 segments, fidelity 7
            // gives 51, and any fidelity above 360 gives 1.
            var currentSegmentCount = Mathf.Max(360 / segmentFidelity, 1);
            Mesh outerRingMesh = new Mesh();
            // The band is lineWidth wide and ends at the range, so range 5 with width 0.05 gives
            // 4.95 to 5.
            ProceduralMeshUtils.CreateRing(outerRingMesh, setMaxRange - lineWidth, setMaxRange, currentSegmentCount, currentSegmentCount, -Mathf.PI / 2, Mathf.PI * 2, true);
            outerRing.SetMesh(outerRingMesh, abilityId);

            Mesh dashedLineMesh = new Mesh();
            // A thin ring of width lineWidth ending at setMaxRange - innerRingOffset, so range 5 gives 4.45 to 4.5.
            ProceduralMeshUtils.CreateRing(dashedLineMesh, setMaxRange - innerRingOffset - lineWidth, setMaxRange - innerRingOffset, currentSegmentCount, currentSegmentCount, -Mathf.PI / 2, Mathf.PI * 2, true);
            dashedLine.SetMesh(dashedLineMesh, abilityId);

            Mesh circleMesh = new Mesh();
            // An inner radius of 0 makes a filled disc instead of a ring.
            ProceduralMeshUtils.CreateRing(circleMesh, 0, setMaxRange, currentSegmentCount, currentSegmentCount, -Mathf.PI / 2, Mathf.PI * 2, true);
            gradient.SetMesh(circleMesh, abilityId);
        }
    }
}
