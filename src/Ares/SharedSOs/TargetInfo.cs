/*
 * Targeting settings for an ability. They cover range and range mode, width, team alignment,
 * random offsets, an optional totem to cast from, segments, bounces, and a required target or
 * status effect. TargetInfo implements its own nested IReadonly interface, so callers can be given
 * a view without setters. A mutable duplicate comes from the copying constructor, which calls
 * CopyTo on the source. Fixed-point settings are stored as FixWrapper for serialization and
 * converted to Fix when read. GetInvalidTargetNotif builds the localized message for a failed
 * target requirement.
 */
using FixedPointy;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class TargetInfo : TargetInfo.IReadonly
    {
        /// <summary>
        /// Gives read access to every setting, plus CopyTo, which lets a holder of this view fill a
        /// separate mutable instance.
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

        [SerializeField] private TeamAlignment teamAlignment;
        [SerializeField] private FixWrapper minRandomOffset;
        [SerializeField] private FixWrapper maxRandomOffset;
        [SerializeField] private TotemData castFromTotemType;
        /// <summary>
        /// Both range values start at zero, written as Fix ratios.
        /// </summary>
        [SerializeField] private Range range = new Range(Fix.Ratio(0, 1), Fix.Ratio(0, 1));
        [SerializeField] private RangeMode rangeMode = RangeMode.RadialDistance;
        [SerializeField] private FixWrapper width = new FixWrapper(Fix.Ratio(0, 1));
        [SerializeField] private List<FixVec2> targetingParamsFixVec2 = new List<FixVec2>();
        [SerializeField] private bool ignoreRange;
        [SerializeField] private bool requiresTarget = false;
        [SerializeField] private bool isTotemAura = false;
        [SerializeField] private StatusEffectData requiredStatusEffect;
        [SerializeField] private bool requirePlayerIsStatusEffectSource;
        /// <summary>
        /// The scaled multipliers default to 1.0 for the maximum and 0.5 for the minimum.
        /// </summary>
        [SerializeField] private FixWrapper scaledMaxMultiplier = new FixWrapper(1.0f);
        [SerializeField] private FixWrapper scaledMinMultiplier = new FixWrapper(0.5f);
        [SerializeField] private bool fixedRotation;
        [SerializeField] private int numSegments = 2;
        [SerializeField] private AbilityData secondaryTargetAbility;
        [SerializeField] private int numBounces = 1;
        [SerializeField] private FixWrapper bounceDistance = new FixWrapper(1.0f);
        /// <summary>
        /// The custom segment list and its use flag are separate fields, so the list is kept and
        /// copied even while the flag is off.
        /// </summary>
        [SerializeField] private List<int> customSegments = new List<int>();
        [SerializeField] private bool useCustomSegments;

        public TargetInfo()
        {
        }

        /// <summary>
        /// Sets range, mode, width, alignment, offsets, totem type, vector parameters and the aura
        /// flag; every other setting keeps its field default. The vector list is stored by
        /// reference, not copied.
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
        /// Fills this new instance from another through the source's CopyTo, so what CopyTo writes
        /// defines what a copy holds.
        /// </summary>
        public TargetInfo(IReadonly copy)
        {
            // Field initializers have already run, so the lists CopyTo copies into already exist.
            copy.CopyTo(this);
        }

        /// <summary>
        /// Writes every setting into copyTo and returns it, which allows chaining. The two lists
        /// are passed to CoreUtilShared.ShallowCopyTo with copyTo's existing lists as targets, so
        /// copyTo keeps its own list objects. All other fields are assigned directly.
        /// </summary>
        public TargetInfo CopyTo(TargetInfo copyTo)
        {
            // A new Range is built, so the copy does not share the source's Range object.
            copyTo.range = new Range(range);
            copyTo.rangeMode = this.rangeMode;
            copyTo.width = width;
            copyTo.teamAlignment = this.teamAlignment;
            copyTo.minRandomOffset = minRandomOffset;
            copyTo.maxRandomOffset = maxRandomOffset;
            copyTo.castFromTotemType = castFromTotemType;
            copyTo.ignoreRange = ignoreRange;
            copyTo.requiresTarget = requiresTarget;
            copyTo.requiredStatusEffect = requiredStatusEffect;
            copyTo.requirePlayerIsStatusEffectSource = requirePlayerIsStatusEffectSource;
            copyTo.fixedRotation = fixedRotation;
            copyTo.secondaryTargetAbility = secondaryTargetAbility;
            copyTo.numSegments = numSegments;
            copyTo.scaledMaxMultiplier = scaledMaxMultiplier;
            copyTo.scaledMinMultiplier = scaledMinMultiplier;
            copyTo.numBounces = numBounces;
            copyTo.bounceDistance = bounceDistance;
            copyTo.isTotemAura = isTotemAura;
            CoreUtilShared.ShallowCopyTo<FixVec2>(this.targetingParamsFixVec2,
                copyTo.targetingParamsFixVec2);
            copyTo.useCustomSegments = useCustomSegments;
            CoreUtilShared.ShallowCopyTo<int>(customSegments, copyTo.customSegments);

            return copyTo;
        }

        public Range.IReadonly GetRangeRo() => range;
        public RangeMode GetRangeMode() => rangeMode;
        public Fix GetWidth() => width.ToFix();
        public TeamAlignment GetTeamAlignment() => teamAlignment;
        public Fix GetMinRandomOffset() => minRandomOffset.ToFix();
        public Fix GetMaxRandomOffset() => maxRandomOffset.ToFix();
        public List<FixVec2> GetTargetingParamsFixVec2() => this.targetingParamsFixVec2;
        public bool GetDoesIgnoreRange() => this.ignoreRange;
        public bool RequiresTarget => requiresTarget;
        public AbilityData SecondaryTargetAbility => this.secondaryTargetAbility;
        public bool FixedRotation => fixedRotation;
        public bool RequirePlayerIsStatusEffectSource => this.requirePlayerIsStatusEffectSource;
        public Fix ScaledMinMultiplier => scaledMinMultiplier.ToFix();
        public Fix ScaledMaxMultiplier => scaledMaxMultiplier.ToFix();
        public int NumSegments => numSegments;
        /// <summary>
        /// Derived from the range mode rather than stored, and true only for ScaledRadialDistance.
        /// </summary>
        public bool UseDistanceDamageScaling => rangeMode == RangeMode.ScaledRadialDistance;
        public int NumBounces => numBounces;
        public Fix BounceDistance => bounceDistance.ToFix();
        public bool IsTotemAura => this.isTotemAura;
        public IReadOnlyList<int> CustomSegments => customSegments;
        public bool UseCustomSegments => useCustomSegments;

        /// <summary>
        /// Returns true with the totem when one is assigned; otherwise it returns false with a null
        /// value.
        /// </summary>
        public bool TryGetCastFromTotemType(out TotemData value)
        {
            bool returnedVal = this.castFromTotemType != null;
            value = this.castFromTotemType;
            return returnedVal;
        }

        /// <summary>
        /// Stores the given Range object itself, unlike CopyTo, which builds a new one.
        /// </summary>
        public void SetRange(Range setRange)
        {
            this.range = setRange;
        }

        public void SetRangeMode(RangeMode setRangeMode)
        {
            this.rangeMode = setRangeMode;
        }

        /// <summary>
        /// Wraps the Fix value so it can be serialized.
        /// </summary>
        public void SetWidth(Fix setWidth)
        {
            this.width = new FixWrapper(setWidth);
        }

        /// <summary>
        /// A null field means there is no status effect requirement; the method then returns false
        /// with a null out value.
        /// </summary>
        public bool TryGetRequiredStatusEffect(out StatusEffectData statusEffect)
        {
            if (requiredStatusEffect != null)
            {
                statusEffect = requiredStatusEffect;
                return true;
            }

            statusEffect = null;
            return false;
        }

        /// <summary>
        /// Without a required status effect, it returns the generic requires-target text. Otherwise
        /// it localizes the effect's name first and passes it as the StatusEffectName argument of
        /// the requires-status-effect text.
        /// </summary>
        public string GetInvalidTargetNotif(LocalizationSystem.State.IReadonly localizationRo)
        {
            if (requiredStatusEffect == null)
            {
                return localizationRo.Localize(MsgLocKey.RequiresTarget.GetKey());
            }

            string localizedRequiredStatusEffectName = localizationRo.Localize(requiredStatusEffect.NameKey);

            return localizationRo.Localize(MsgLocKey.RequiresStatusEffect.GetKey(),
                (MsgLocArg.StatusEffectName.GetArgName(), (object)localizedRequiredStatusEffectName));
        }
    }
}
