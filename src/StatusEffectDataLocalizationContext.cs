/*
 * Fills localization placeholders for a status effect described by its data asset. It uses the
 * local player's unit, the unit the effect is attached to, the effect data, a read-only world
 * state and an asset library. Instances come from GenericPools through GetFromPool, filled by Init
 * or with most fields cleared. OnReleaseGenericPoolObject drops the world state reference.
 * Replacement text tries the integer lookups first and formats the result, then falls back to a
 * string lookup from the asset library. The integer lookups run in a fixed order: action
 * parameter, action damage, proc chance, then status effect stat.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class StatusEffectDataLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        private StatusEffectData statusEffectData;
        /// <summary>
        /// Starts invalid, so the context fails IsValid until Init supplies a real unit.
        /// </summary>
        private EntityHandle localPlayerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle attachedUnitHandle = EntityHandle.InvalidEntity;
        private WorldState.IReadonly worldStateRo;
        private AssetLibrary assetLibrary;

        public static UsingGenericPoolObject<StatusEffectDataLocalizationContext> GetFromPool(StatusEffectData setStatusEffectData,
            EntityHandle setLocalPlayerUnitHandle,
            EntityHandle setAttachedUnitHandle,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out StatusEffectDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.Init(setStatusEffectData, setLocalPlayerUnitHandle, setAttachedUnitHandle, setWorldStateRo, setAssetLibrary);
            return getLocks;
        }
        
        /// <summary>
        /// Clears the data, attached unit, world state and asset library, but leaves
        /// localPlayerUnitHandle as the pooled instance had it. The context still fails IsValid
        /// because the attached handle and references are cleared.
        /// </summary>
        public static UsingGenericPoolObject<StatusEffectDataLocalizationContext> GetFromPool(out StatusEffectDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.statusEffectData = null;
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
            // All five must be set. An instance from the parameterless GetFromPool always fails
            // here until Init runs.
            return localPlayerUnitHandle.IsValid && attachedUnitHandle.IsValid && statusEffectData != null && worldStateRo != null && assetLibrary != null;
        }

        /// <summary>
        /// An amount of 1500 becomes "1,500" through "n0" under an English culture. A parameter
        /// that matches no lookup gives false and an empty string.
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

            // Logs each field's state, showing the effect by its DebugName, then reports no match.
            // The string lookup only reads the asset library, but it still needs the whole context
            // to be valid.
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
        /// Returns the first match, so the call order decides which value wins when a name fits
        /// several lookups. The explicit check after the assert keeps the lookups from running on a
        /// half-filled context.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
        {
            paramAmount = 0;
            Log.Assert(LogGroups.Gameplay, IsValid());

            if (!IsValid())
                return false;

            if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt(param, assetLibrary, out paramAmount))
                return true;

            // Passes 0 first, then the local player and the attached unit in separate entity
            // slots. No ability in use, no live effect handle, the effect data and the
            // StatusEffectData preview type follow. The first out value is discarded and only the
            // second becomes the amount.
            if (LocalizationContextHelper.TryGetLocalizationParameterActionDamage(param, 0, localPlayerUnitHandle, EntityHandle.InvalidEntity, attachedUnitHandle, EntityHandle.InvalidEntity, null,
                    WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, statusEffectData,
                    WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid, DamagePreviewType.StatusEffectData, worldStateRo, assetLibrary, out int _, out paramAmount))
            {
                return true;
            }

            // The proc-chance and stat lookups here take only the asset library, not the effect
            // data held by this context.
            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectStat(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            return false;
        }
    }
}
