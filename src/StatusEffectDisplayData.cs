/*
 * Carries what a UI needs to show one effect on an entity. It holds either a status effect with
 * stack and count values or a totem aura, depending on which constructor is used. The two Try
 * getters report which kind was set by checking their field for null. With the aura constructor,
 * the instance handle keeps its invalid default, stacks stay at zero and both counts stay null.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class StatusEffectDisplayData
    {
        public readonly EntityHandle attachedEntityHandle = EntityHandle.InvalidEntity;
        public readonly EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;
        public readonly WorldHandle.Handle<WorldHandle.StatusEffect> statusEffectInstanceHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;

        readonly StatusEffectData statusEffectData;
        readonly TotemAuraData totemAuraData; 

        public int stacks;
        /// <summary>
        /// Nullable, so null marks a count that was not supplied, as distinct from zero.
        /// </summary>
        public int? numeratorCount;
        public int? denominatorCount;

        public bool TryGetStatusEffectData(out StatusEffectData value)
        {
            value = statusEffectData;
            // False when the aura constructor was used, or when a null status effect was passed
            // in.
            return value != null;
        }

        public bool TryGetTotemAuraData(out TotemAuraData value)
        {
            value = totemAuraData;
            return value != null;
        }

        /// <summary>
        /// Leaves the aura data null, so TryGetTotemAuraData reports false for an instance built
        /// this way.
        /// </summary>
        public StatusEffectDisplayData(
            EntityHandle    setAttachedEntityHandle,
            EntityHandle    setSourceEntityHandle,
            WorldHandle.Handle<WorldHandle.StatusEffect> setStatusEffectInstanceHandle,
            StatusEffectData       setStatusEffectData,
            int             setStacks,
            int?            setNumeratorCount,
            int?            setDenominatorCount)
        {
            attachedEntityHandle = setAttachedEntityHandle;
            sourceEntityHandle = setSourceEntityHandle;
            statusEffectInstanceHandle = setStatusEffectInstanceHandle;
            statusEffectData = setStatusEffectData;
            stacks = setStacks;
            numeratorCount = setNumeratorCount;
            denominatorCount = setDenominatorCount;
        }

        public StatusEffectDisplayData(
            EntityHandle    setAttachedEntityHandle,
            EntityHandle    setSourceEntityHandle,
            TotemAuraData   setTotemAuraData)
        {
            attachedEntityHandle = setAttachedEntityHandle;
            sourceEntityHandle = setSourceEntityHandle;
            totemAuraData = setTotemAuraData;
        }
    }
}
