/*
 * Fills localization placeholders for a status effect state. It holds the effect's data, the local
 * player's unit, the unit the effect is attached to, a read-only world state and an asset library.
 * Instances come from GenericPools through GetFromPool, filled by Init or with all five fields
 * cleared. OnReleaseGenericPoolObject drops the world state reference. Replacement text tries the
 * integer lookups first, then a string lookup from the asset library. Proc chance is read from the
 * effect data before the asset library, and the effect's action damage is the last resort.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;

namespace LansaLix
{
    public sealed class StatusEffectStateLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        private StatusEffectData statusEffectData;
        /// <summary>
        /// Starts invalid, so the context fails IsValid until Init supplies a real unit.
        /// </summary>
        private EntityHandle localPlayerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle attachedUnitHandle = EntityHandle.InvalidEntity;
        private WorldState.IReadonly worldStateRo;
        private AssetLibrary assetLibrary;

        public static UsingGenericPoolObject<StatusEffectStateLocalizationContext> GetFromPool(StatusEffectData setStatusEffectData,
            EntityHandle setLocalPlayerUnitHandle,
            EntityHandle setAttachedUnitHandle,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out StatusEffectStateLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.Init(setStatusEffectData, setLocalPlayerUnitHandle, setAttachedUnitHandle, setWorldStateRo, setAssetLibrary);
            return getLocks;
        }
        
        /// <summary>
        /// Resets all five fields, including the local player handle, so nothing from an earlier
        /// use survives. Lookups return false until Init is called.
        /// </summary>
        public static UsingGenericPoolObject<StatusEffectStateLocalizationContext> GetFromPool(out StatusEffectStateLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.statusEffectData = null;
            context.localPlayerUnitHandle = EntityHandle.InvalidEntity;
            context.attachedUnitHandle = EntityHandle.InvalidEntity;
            context.worldStateRo = null;
            context.assetLibrary = null;
            return getLocks;
        }

        public void Init(StatusEffectData setStatusEffectData, EntityHandle setLocalPlayerUnitHandle, EntityHandle setAttachedUnitHandle,
            WorldState.IReadonly setWorldStateRo, AssetLibrary setAssetLibrary)
        {
            statusEffectData = setStatusEffectData;
            localPlayerUnitHandle = setLocalPlayerUnitHandle;
            attachedUnitHandle = setAttachedUnitHandle;
            worldStateRo = setWorldStateRo;
            assetLibrary = setAssetLibrary;
        }

        /// <summary>
        /// Only the world state is released. The effect data, asset library and handles stay until
        /// the next GetFromPool or Init replaces them.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null; // nulled to avoid memory leak. 
        }

        private bool IsValid()
        {
            // Needs both handles valid and all three references set. Any single gap makes every
            // lookup return false.
            return localPlayerUnitHandle.IsValid && attachedUnitHandle.IsValid && statusEffectData != null && worldStateRo != null && assetLibrary != null;
        }

        /// <summary>
        /// Numbers win over strings: an amount of 2500 becomes "2,500" through "n0" under an
        /// English culture. With no match, the method returns false and an empty string.
        /// </summary>
        public bool TryGetLocalizationParameterReplacementText(string param, out string paramValue)
        {
            paramValue = string.Empty;
            if (TryGetLocalizationParameterPluralAmount(param, out var amountParam))
            {
                paramValue = amountParam.ToString("n0");
                return true;
            }

            if (TryGetLocalizationParameterStringValue(param, out var stringParam))
            {
                paramValue = stringParam;
                return true;
            }

            return false;
        }

        private bool TryGetLocalizationParameterStringValue(string param, out string result)
        {
            result = string.Empty;

            // Logs each field's state, showing the effect by its DebugName, and returns false.
            if (!IsValid())
            {
                Log.Error(
                    LogGroups.Gameplay,
                    $"Tried to get loc parameters when in an invalid state: attachedUnitHandle: {attachedUnitHandle} statusEffectData: {(statusEffectData != null ? statusEffectData.DebugName : "(null)")} worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
                return false;
            }

            if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsString(param, assetLibrary, out string actionParamAsString))
            {
                result = actionParamAsString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first match among five lookups, so their order decides which value is shown
        /// when a name fits more than one. The explicit check after the assert stops the lookups
        /// from running on a half-filled context.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
        {
            paramAmount = 0;
            Log.Assert(LogGroups.Gameplay, IsValid());

            if (!IsValid())
                return false;

            if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt(param, assetLibrary, out paramAmount))
                return true;

            // Proc chance is looked up on this context's effect data before the asset-library
            // version. When both match, the effect data value is used.
            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance(param, statusEffectData, out paramAmount))
            {
                return true;
            }

            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            // Stat values come only from the asset library, not from the effect data.
            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectStat(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            // Last resort: the effect's action damage for the local player and the attached unit.
            // The first out value is discarded and the second becomes the amount.
            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectActionDamage(param, localPlayerUnitHandle, attachedUnitHandle, statusEffectData, worldStateRo, assetLibrary, out int _, out paramAmount))
            {
                return true;
            }

            return false;
        }
    }
}
