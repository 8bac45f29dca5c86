/*
 * State controller for totem abilities. BindTotemTargetParams builds a rotation facing from the
 * ability origin toward the target, with world up. BindTotemTargetParamsInternal then stores both
 * positions, applies that rotation, and uses the attachment transform as the targeting origin when
 * one exists. targetInfo and targetedUnitData are accepted but not read here.
 */
using UnityEngine;
using UnityEngine.Playables;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState Totem")]
    public class FxTotem : FxStateController
    {
        public virtual void BindTotemTargetParams(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
            LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo,
            VisualEffectsSystem.AbilityPlayedInfo.TargetUnitInfo targetedUnitData)
        {
            // If origin and target coincide, the direction is zero and Unity's LookRotation
            // returns the identity rotation.
            Quaternion rotToTargetingPos = Quaternion.LookRotation((abilityTargetPosition - abilityOriginPosition).normalized, Vector3.up);

            BindTotemTargetParamsInternal(abilityOriginPosition, abilityTargetPosition, rotToTargetingPos, targetInfo);
        }

        protected void BindTotemTargetParamsInternal(Vector3 abilityOriginPosition, Vector3 abilityTargetPosition,
            Quaternion rotToTargetingPos,
            LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo)
        {
            BindTargetingParamsInternal(abilityOriginPosition, abilityTargetPosition);

            SetFxRotation(rotToTargetingPos);

            if (FxControllerAttachmentTransform != null)
            {
                TargetingTransformOrigin = FxControllerAttachmentTransform;
            }
        }
    }
}
