/*
 * Fills localization placeholders for a trinket owned by the player's unit. It holds the trinket
 * data, that unit, a damage preview type, a read-only world state and an asset library. Instances
 * come from GenericPools through GetFromPool, filled by Init or with every field cleared.
 * OnReleaseGenericPoolObject drops the world state reference. Replacement text tries six integer
 * lookups in a fixed order, then falls back to a string lookup from the asset library. This
 * context alone includes an equipment stat lookup.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class TrinketDataLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        private TrinketData trinketData;
        /// <summary>
        /// Starts invalid, so the context fails IsValid until Init supplies a real unit.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Set only by Init or cleared to None, and passed to both damage lookups.
        /// </summary>
        private DamagePreviewType damagePreviewType;
        private WorldState.IReadonly worldStateRo;
        private AssetLibrary assetLibrary;

        public static UsingGenericPoolObject<TrinketDataLocalizationContext> GetFromPool(EntityHandle setPlayerUnitHandle,
            TrinketData setTrinketData,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out TrinketDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.Init(setPlayerUnitHandle, setTrinketData, setDamagePreviewType, setWorldStateRo, setAssetLibrary);
            return getLocks;
        }
        
        /// <summary>
        /// Clears all five fields and sets the preview type to None, so lookups return false until
        /// Init is called.
        /// </summary>
        public static UsingGenericPoolObject<TrinketDataLocalizationContext> GetFromPool(out TrinketDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.playerUnitHandle = EntityHandle.InvalidEntity;
            context.trinketData = null;
            context.damagePreviewType = DamagePreviewType.None;
            context.worldStateRo = null;
            context.assetLibrary = null;
            return getLocks;
        }

        public void Init(EntityHandle setPlayerUnitHandle, TrinketData setTrinketData, DamagePreviewType setDamagePreviewType, WorldState.IReadonly setWorldStateRo, AssetLibrary setAssetLibrary)
        {
            playerUnitHandle = setPlayerUnitHandle;
            trinketData = setTrinketData;
            damagePreviewType = setDamagePreviewType;
            worldStateRo = setWorldStateRo;
            assetLibrary = setAssetLibrary;
        }

        /// <summary>
        /// Only the world state is released. The trinket data, asset library, preview type and
        /// handle stay until the next GetFromPool or Init replaces them.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null; // nulled to avoid memory leak. 
        }

        private bool IsValid()
        {
            // Four conditions must all hold. The trinket data is checked here, but none of the
            // lookups below is given it.
            return playerUnitHandle.IsValid && trinketData != null && worldStateRo != null && assetLibrary != null;
        }

        /// <summary>
        /// A number found by any integer lookup is formatted with "n0", so 40000 becomes "40,000"
        /// under an English culture. With no match, the method returns false and an empty string.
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

            // Logs each field's state, showing the trinket by its DebugName, then reports no
            // match.
            if (!IsValid())
            {
                Log.Error(
                    LogGroups.Gameplay,
                    $"Tried to get loc parameters when in an invalid state: playerUnitHandle: {playerUnitHandle} trinketData: {(trinketData != null ? trinketData.DebugName : "(null)")} worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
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
        /// An invalid context is logged as an error here rather than asserted. The lookups then run
        /// in order and the first match wins: action parameter, action damage, ability damage, proc
        /// chance, status effect stat, equipment stat.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
        {
            paramAmount = 0;

            if (!IsValid())
            {
                Log.Error(
                    LogGroups.Gameplay,
                    $"Tried to get loc parameters when in an invalid state: playerUnitHandle: {playerUnitHandle} trinketData: {trinketData?.DebugName ?? "(null)"}  worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
                return false;
            }

            if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt(param, assetLibrary, out paramAmount))
                return true;

            // The player unit fills both of the first two entity slots and the other two slots
            // stay invalid. The preview type comes from Init.
            if (LocalizationContextHelper.TryGetLocalizationParameterActionDamage(param, playerUnitHandle, playerUnitHandle, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, damagePreviewType, worldStateRo, assetLibrary, out paramAmount))
                return true;

            // Uses an invalid ability-in-use handle, so ability damage is taken for the player
            // unit with no ability in use.
            if (LocalizationContextHelper.TryGetLocalizationParameterAbilityDamage(param, playerUnitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, damagePreviewType, worldStateRo, assetLibrary, out paramAmount))
                return true;

            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectStat(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            // Reached only when none of the earlier lookups matched the parameter name.
            if (LocalizationContextHelper.TryGetLocalizationParameterEquipmentStat(param, assetLibrary, out paramAmount))
            {
                return true;
            }

            return false;
        }
    }
}
