/*
 * Serializable targeting settings for an ability, covering alignment, range and range mode, width,
 * random offsets, an optional source totem, status effect requirements, segment and bounce
 * parameters, and custom point lists. The class implements its own nested IReadonly interface, so
 * callers can be handed a read-only view. Copies go through CopyTo, which the copy constructor
 * also uses. A few setters change range, mode and width after creation. GetInvalidTargetNotif
 * builds a localized message that names the required status effect when one is set.
 */
using System.Collections.Generic;
using FixedPointy;
using JetBrains.Annotations;
using Localization.Core;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    [PublicAPI]
    public sealed class TargetInfo : TargetInfo.IReadonly
    {
        [SerializeField]
        TeamAlignment teamAlignment;

        /// <summary>
        /// Fix values are kept in FixWrapper fields for serialization and converted with ToFix each
        /// time they are read.
        /// </summary>
        [SerializeField]
        FixWrapper minRandomOffset;

        [SerializeField]
        FixWrapper maxRandomOffset;

        [SerializeField]
        TotemData castFromTotemType;
        
        [SerializeField]
        bool ignoreRange;

        [SerializeField]
        bool requiresTarget;

        [SerializeField]
        bool isTotemAura;

        [SerializeField]
        StatusEffectData requiredStatusEffect;

        [SerializeField]
        bool requirePlayerIsStatusEffectSource;
        
        [SerializeField]
        bool fixedRotation;


        [SerializeField]
        AbilityData secondaryTargetAbility;
        
        [SerializeField]
        bool useCustomSegments;
        
        [SerializeField]
        Range range = new Range((Fix)0, (Fix)0);

        [SerializeField]
        RangeMode rangeMode = RangeMode.RadialDistance;

        /// <summary>
        /// Fix.Ratio(0, 1) makes the default width zero.
        /// </summary>
        [SerializeField]
        FixWrapper width = new FixWrapper(Fix.Ratio(0, 1));

        [SerializeField]
        List<FixVec2> targetingParamsFixVec2 = new List<FixVec2>();

        [SerializeField]
        FixWrapper scaledMaxMultiplier = new FixWrapper(1.0f);

        /// <summary>
        /// The default min and max scaled multipliers are 0.5 and 1.0, built from floats.
        /// </summary>
        [SerializeField]
        FixWrapper scaledMinMultiplier = new FixWrapper(0.5f);

        [SerializeField]
        int numSegments = 2; // 2 = Split any value in half, 3 is split into thirds, etc

        [SerializeField]
        int numBounces = 1;

        [SerializeField]
        List<int> customSegments = new List<int>();

        [SerializeField]
        FixWrapper bounceDistance = new FixWrapper(1f);

        public TargetInfo()
        {
        }

        /// <summary>
        /// Sets only the listed fields; ignoreRange, requiresTarget, the status effect, segment and
        /// bounce fields keep their initializer defaults. The FixVec2 list is stored by reference
        /// rather than copied, so the caller and this object share it.
        /// </summary>
        public TargetInfo(
            Range setRange,
            RangeMode setRangeMode,
            Fix setWidth,
            TeamAlignment alignment,
            Fix setMinRandomOffset,
            Fix setMaxRandomOffset,
            TotemData setCastFromTotemType,
            List<FixVec2> setTargetingParamsFixVec2,
            List<FixWrapper> setTargetingParamsFix,
            bool setIsTotemAura)
        {
            this.range = setRange;
            this.rangeMode = setRangeMode;
            this.width = new FixWrapper(setWidth);
            this.teamAlignment = alignment;
            this.minRandomOffset = new FixWrapper(setMinRandomOffset);
            this.maxRandomOffset = new FixWrapper(setMaxRandomOffset);
            this.castFromTotemType = setCastFromTotemType;
            this.targetingParamsFixVec2 = setTargetingParamsFixVec2;
            this.isTotemAura = setIsTotemAura;
        }

        /// <summary>
        /// Builds the new instance by having the source write into it. Field initializers run
        /// before this body, so the list fields of this object are non-null when CopyTo passes them
        /// to CoreUtilShared.ShallowCopyTo.
        /// </summary>
        public TargetInfo(IReadonly copy)
        {
            copy.CopyTo(this);
        }

        /// <summary>
        /// Writes every serialized field into copyTo and returns it. Range gets a new Range built
        /// from this one, while FixWrapper and reference fields are assigned directly. Both lists
        /// go through CoreUtilShared.ShallowCopyTo into copyTo's existing list objects, and those
        /// objects are never reassigned.
        /// </summary>
        public TargetInfo CopyTo(TargetInfo copyTo)
        {
            copyTo.range = new Range(range);
            copyTo.rangeMode = this.rangeMode;
            copyTo.width = this.width;
            copyTo.teamAlignment = this.teamAlignment;
            copyTo.minRandomOffset = this.minRandomOffset;
            copyTo.maxRandomOffset = this.maxRandomOffset;
            copyTo.castFromTotemType = this.castFromTotemType;
            copyTo.ignoreRange = this.ignoreRange;

            copyTo.requiresTarget = this.requiresTarget;
            copyTo.requiredStatusEffect = this.requiredStatusEffect;
            copyTo.requirePlayerIsStatusEffectSource = this.requirePlayerIsStatusEffectSource;
            copyTo.fixedRotation = this.fixedRotation;
            copyTo.secondaryTargetAbility = this.secondaryTargetAbility;
            copyTo.numSegments = this.numSegments;
            copyTo.scaledMaxMultiplier = this.scaledMaxMultiplier;
            copyTo.scaledMinMultiplier = this.scaledMinMultiplier;
            
            copyTo.numBounces = this.numBounces;
            copyTo.bounceDistance = this.bounceDistance;

            copyTo.isTotemAura = this.isTotemAura;

            CoreUtilShared.ShallowCopyTo(this.targetingParamsFixVec2, copyTo.targetingParamsFixVec2);

            copyTo.useCustomSegments = this.useCustomSegments;
            CoreUtilShared.ShallowCopyTo(this.customSegments, copyTo.customSegments);

            return copyTo;
        }

        /// <summary>
        /// The read-only surface that TargetInfo implements. Besides getters it includes CopyTo, so
        /// a holder of the read-only view can still produce a mutable copy.
        /// </summary>
        public interface IReadonly
        {
            TargetInfo CopyTo(TargetInfo copyTo);
            Range.IReadonly GetRangeRo();
            RangeMode GetRangeMode();
            Fix GetWidth();
            TeamAlignment GetTeamAlignment();
            Fix GetMinRandomOffset();
            Fix GetMaxRandomOffset();

            bool TryGetCastFromTotemType(out TotemData value);
            List<FixVec2> GetTargetingParamsFixVec2();
            bool GetDoesIgnoreRange();

            bool RequiresTarget { get; }

            bool TryGetRequiredStatusEffect(out StatusEffectData requiredStatusEffect);
            bool RequirePlayerIsStatusEffectSource { get; }
            AbilityData SecondaryTargetAbility { get; }
            Fix ScaledMinMultiplier { get; }
            Fix ScaledMaxMultiplier { get; }
            int NumSegments { get; }
            bool UseDistanceDamageScaling { get; }
            bool FixedRotation { get; }

            int NumBounces { get; }
            Fix BounceDistance { get; }
            bool IsTotemAura { get; }


            IReadOnlyList<int> CustomSegments { get; }
            bool UseCustomSegments { get; }

            string GetInvalidTargetNotif(LocalizationSystem.State.IReadonly localizationRo);
        }

        /// <summary>
        /// Returns the stored Range through its read-only interface without copying it, unlike
        /// CopyTo.
        /// </summary>
        public Range.IReadonly GetRangeRo() => this.range;

        public RangeMode GetRangeMode() => this.rangeMode;

        public Fix GetWidth() => this.width.ToFix();

        public TeamAlignment GetTeamAlignment() => this.teamAlignment;

        public Fix GetMinRandomOffset() => this.minRandomOffset.ToFix();

        public Fix GetMaxRandomOffset() => this.maxRandomOffset.ToFix();

        public List<FixVec2> GetTargetingParamsFixVec2() => this.targetingParamsFixVec2;

        public bool GetDoesIgnoreRange() => this.ignoreRange;

        public bool RequiresTarget => this.requiresTarget;

        public AbilityData SecondaryTargetAbility => this.secondaryTargetAbility;

        public bool FixedRotation => this.fixedRotation;

        public bool RequirePlayerIsStatusEffectSource => this.requirePlayerIsStatusEffectSource;

        public Fix ScaledMinMultiplier => this.scaledMinMultiplier.ToFix();

        public Fix ScaledMaxMultiplier => this.scaledMaxMultiplier.ToFix();
        
        public int NumSegments => this.numSegments;
        
        /// <summary>
        /// Derived from rangeMode rather than stored, so switching the mode with SetRangeMode also
        /// switches this.
        /// </summary>
        public bool UseDistanceDamageScaling => this.rangeMode == RangeMode.ScaledRadialDistance;

        public int NumBounces => this.numBounces;
        
        public Fix BounceDistance => this.bounceDistance.ToFix();

        public bool IsTotemAura => this.isTotemAura;
        public bool UseCustomSegments => this.useCustomSegments;
        
        public IReadOnlyList<int> CustomSegments => this.customSegments;

        /// <summary>
        /// Reports whether a totem type is assigned. The out value receives the field in either
        /// case, so it is null when the result is false.
        /// </summary>
        public bool TryGetCastFromTotemType(out TotemData value)
        {
            bool result = this.castFromTotemType != null;
            value = this.castFromTotemType;
            return result;
        }

        /// <summary>
        /// Stores the given Range as is, unlike CopyTo, which builds a new Range from this one.
        /// </summary>
        public void SetRange(Range setRange) => this.range = setRange;

        public void SetRangeMode(RangeMode setRangeMode) => this.rangeMode = setRangeMode;

        public void SetWidth(Fix setWidth) => this.width = new FixWrapper(setWidth);

        public bool TryGetRequiredStatusEffect(out StatusEffectData statusEffect)
        {
            if (this.requiredStatusEffect != null)
            {
                statusEffect = this.requiredStatusEffect;
                return true;
            }

            statusEffect = null;
            return false;
        }

        /// <summary>
        /// With no required status effect, returns the localized RequiresTarget message. Otherwise
        /// it first localizes the effect's NameKey, then passes that text as the StatusEffectName
        /// argument into the RequiresStatusEffect message, so the message names the specific
        /// effect.
        /// </summary>
        public string GetInvalidTargetNotif(LocalizationSystem.State.IReadonly localizationRo)
        {
            if (this.requiredStatusEffect == null)
            {
                return localizationRo.Localize(MsgLocKey.RequiresTarget.GetKey());
            }

            string statusEffectName = localizationRo.Localize(this.requiredStatusEffect.NameKey);

            return localizationRo.Localize(MsgLocKey.RequiresStatusEffect.GetKey(), (MsgLocArg.StatusEffectName.GetArgName(), (object)statusEffectName));
        }
    }

}
