/*
 * Carries one targeting snapshot into TargetingElement. SetAbility keys its mesh cache on
 * abilityId and secondaryTargetAbilityId, compares currentTargetInfoIsMutated and
 * secondaryTargetIsMutated with cached flags, and reads isInRange and combatCenter. The remaining
 * fields are passed through to subclass hooks.
 */
using UnityEngine;
using UnityEngine.Animations;

namespace LansaLix.Ares
{
    public class TargetElementInfo
    {
        public string abilityId;
        public bool isInRange;
        public EntityHandle directTargetHandle;
        public bool hasValidTarget;

        public Vector3 combatCenter;
        public SharedSOs.TargetInfo.IReadonly targetingInfo;
        public bool currentTargetInfoIsMutated;

        public Vector3 positionOrigin;
        public Vector3 positionDestination;

        public Vector3 relativeTargetPos;
        public Vector3 toTargetPosDir;
        public Vector3 pointerPos;
        public float distanceToTargetPos;
        public float maxAbilityDistance;

        public Vector3 localUnitPosition;
        public Vector3 unitSizeScale;
        public GenericEntitySize unitGenericEntitySize;
        public Vector3 localUnitSizeScale;
        public GenericEntitySize targetSize;
        public float localUnitRadius;

        /// <summary>
        /// SetAbility reads the secondary id and flag only when this is true.
        /// </summary>
        public bool hasSecondaryTargetAbility;
        public bool secondaryTargetIsMutated;
        public string secondaryTargetAbilityId;
        public SharedSOs.TargetInfo.IReadonly secondaryTargetInfo;
        public EntityHandle localPlayerEntityHandle;

        public float distanceToSecondaryTargetPos;
    }
}
