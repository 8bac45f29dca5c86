/*
 * Bundles an action with a radius and the color for that radius; the radius defaults to
 * Fix.Ratio(5, 1), which is 5, and the color to opaque white.
 */
using System;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class PassiveActionData
    {
        [SerializeField] private ActionDataWrapper actionData = default;
        [SerializeField] private FixWrapper radius = new FixWrapper( Fix.Ratio( 5, 1 ) );
        [SerializeField] private Color radiusColor = new Color( 1,1,1,1 );

        public Fix GetRadius() { return radius.ToFix(); }
        public Color GetRadiusColor() { return radiusColor; }
        public ActionDataWrapper GetActionData() { return actionData; }
    }
}
