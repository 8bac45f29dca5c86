/*
 * Fills localization placeholders for a pickup seen by a unit. It holds a unit handle, a pickup
 * handle, an asset library and a read-only world state, and passes each parameter name to
 * LocalizationContextHelper lookups. GetFromPool takes an instance from GenericPools and either
 * fills it through Init or clears every field. It returns the pool's UsingGenericPoolObject
 * wrapper and hands out the instance through an out parameter.
 * TryGetLocalizationParameterReplacementText tries the numeric lookups first, then a string
 * lookup.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class PickupLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        /// <summary>
        /// Both handles start invalid, so a new context fails IsValid until Init sets them.
        /// </summary>
        private EntityHandle unitHandle = EntityHandle.InvalidEntity;
        private EntityHandle pickupHandle = EntityHandle.InvalidEntity;
        private AssetLibrary assetLibrary;
        private WorldState.IReadonly worldStateRo;

        /// <summary>
        /// Fills all four fields through Init, so a reused instance carries none of its previous
        /// values.
        /// </summary>
        public static UsingGenericPoolObject<PickupLocalizationContext> GetFromPool(
            EntityHandle setUnitHandle,
            EntityHandle setPickupHandle, 
            AssetLibrary setAssetLibrary,
            WorldState.IReadonly worldStateRo,
            out PickupLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.Init(setUnitHandle, setPickupHandle, setAssetLibrary, worldStateRo);
            return getLocks;
        }
        
        /// <summary>
        /// Clears every field, so every lookup returns false until Init is called.
        /// </summary>
        public static UsingGenericPoolObject<PickupLocalizationContext> GetFromPool(out PickupLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.unitHandle = EntityHandle.InvalidEntity;
            context.pickupHandle = EntityHandle.InvalidEntity;
            context.assetLibrary = null;
            context.worldStateRo = null;
            return getLocks;
        }

        public void Init(EntityHandle setUnitHandle, EntityHandle setPickupHandle, AssetLibrary setAssetLibrary, WorldState.IReadonly setWorldStateRo)
        {
            unitHandle = setUnitHandle;
            pickupHandle = setPickupHandle;
            assetLibrary = setAssetLibrary;
            worldStateRo = setWorldStateRo;
        }

        /// <summary>
        /// Only the world state is dropped on release. The handles and asset library keep their
        /// values until the next GetFromPool overwrites them.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null; // nulled to avoid memory leak. 
        }

        private bool IsValid()
        {
            // All four must be set. One invalid handle or null reference makes every lookup fail.
            return unitHandle.IsValid && pickupHandle.IsValid && assetLibrary != null && worldStateRo != null;
        }


        /// <summary>
        /// A parameter that matches both a number and a string is shown as the number. "n0" uses
        /// the current culture with no decimals, so 12345 becomes "12,345" under an English
        /// culture. On no match this returns false with an empty string.
        /// </summary>
        public bool TryGetLocalizationParameterReplacementText(string param, out string paramValue)
        {
            paramValue = "";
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

            // Reports the state of each field rather than throwing, then reports no match.
            if (!IsValid())
            {
                Log.Error(
                    LogGroups.Gameplay,
                    $"Tried to get loc parameters when in an invalid state: unitHandle: {unitHandle} pickupHandle: {pickupHandle} worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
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
        /// Returns the first match among action-parameter integers, action damage and ability
        /// damage, so this order decides which one wins. The explicit check after the assert still
        /// stops the lookups if the assertion does not halt execution.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
        {
            paramAmount = 0;
            Log.Assert(LogGroups.Gameplay, IsValid());

            if (!IsValid())
                return false;

            if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt(param, assetLibrary, out paramAmount))
                return true;

            // The pickup handle goes in the second entity slot with the PickupState preview, and
            // the last two entity slots stay invalid.
            if (LocalizationContextHelper.TryGetLocalizationParameterActionDamage(param, unitHandle, pickupHandle, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, DamagePreviewType.PickupState, worldStateRo, assetLibrary, out paramAmount))
                return true;

            // An invalid ability-in-use handle means damage is taken for the unit with no ability
            // in use.
            if (LocalizationContextHelper.TryGetLocalizationParameterAbilityDamage(param, unitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, DamagePreviewType.PickupState, worldStateRo, assetLibrary, out paramAmount))
                return true;

            return false;
        }
    }
}
