/*
 * Fills localization placeholders for a totem aura. It holds the aura data, the local player's
 * unit, the caster, the totem it is attached to, a damage preview type, a read-only world state
 * and an asset library. Instances come from GenericPools through GetFromPool, filled by Init or
 * with most fields cleared. OnReleaseGenericPoolObject drops the world state reference. The only
 * numeric lookup is action damage with the preview type chosen by the caller. Any parameter it
 * cannot resolve falls back to a string lookup from the asset library.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;

namespace LansaLix
{
    public sealed class TotemAuraDataLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        private TotemAuraData totemAuraData;
        /// <summary>
        /// All three handles start invalid, so a new context fails IsValid until Init sets them.
        /// </summary>
        private EntityHandle localPlayerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle casterUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle attachedTotemHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Stored by Init and passed straight to the damage lookup. The parameterless GetFromPool
        /// sets it to None.
        /// </summary>
        private DamagePreviewType damagePreviewType;
        private WorldState.IReadonly worldStateRo;
        private AssetLibrary assetLibrary;

        public static UsingGenericPoolObject<TotemAuraDataLocalizationContext> GetFromPool(TotemAuraData setTotemAuraData,
            EntityHandle setLocalPlayerUnitHandle,
            EntityHandle setCasterUnitHandle,
            EntityHandle setAttachedTotemHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out TotemAuraDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.Init(setTotemAuraData, setLocalPlayerUnitHandle, setCasterUnitHandle, setAttachedTotemHandle, setDamagePreviewType, setWorldStateRo, setAssetLibrary);
            return getLocks;
        }
        
        /// <summary>
        /// Clears every field except localPlayerUnitHandle, which keeps the pooled instance's
        /// value. The context still fails IsValid because the caster and totem handles are reset.
        /// </summary>
        public static UsingGenericPoolObject<TotemAuraDataLocalizationContext> GetFromPool(out TotemAuraDataLocalizationContext context)
        {
            var getLocks = GenericPools.Get(out context);
            context.totemAuraData = null;
            context.casterUnitHandle = EntityHandle.InvalidEntity;
            context.attachedTotemHandle = EntityHandle.InvalidEntity;
            context.damagePreviewType = DamagePreviewType.None;
            context.worldStateRo = null;
            context.assetLibrary = null;
            return getLocks;
        }

        public void Init(TotemAuraData setTotemAuraData, EntityHandle setLocalPlayerUnitHandle, EntityHandle setCasterUnitHandle, EntityHandle setAttachedTotemHandle,
            DamagePreviewType setDamagePreviewType, WorldState.IReadonly setWorldStateRo, AssetLibrary setAssetLibrary)
        {
            totemAuraData = setTotemAuraData;
            localPlayerUnitHandle = setLocalPlayerUnitHandle;
            casterUnitHandle = setCasterUnitHandle;
            attachedTotemHandle = setAttachedTotemHandle;
            damagePreviewType = setDamagePreviewType;
            worldStateRo = setWorldStateRo;
            assetLibrary = setAssetLibrary;
        }

        /// <summary>
        /// Only the world state is released. The aura data, asset library, preview type and handles
        /// stay until the next GetFromPool or Init replaces them.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null; // nulled to avoid memory leak. 
        }

        private bool IsValid()
        {
            // Six conditions: three valid handles and three non-null references. Any one missing
            // makes every lookup return false.
            return localPlayerUnitHandle.IsValid && casterUnitHandle.IsValid && attachedTotemHandle.IsValid && totemAuraData != null && worldStateRo != null && assetLibrary != null;
        }

        /// <summary>
        /// Action damage is the only numeric lookup, so any other parameter goes to the string
        /// lookup. A damage amount of 1200 becomes "1,200" through "n0" under an English culture.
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

            // Logs every handle and reference, showing the aura by its DebugName, then reports no
            // match.
            if (!IsValid())
            {
                Log.Error(
                    LogGroups.Gameplay,
                    $"Tried to get loc parameters when in an invalid state:" +
                    $" playerUnitHandle: {localPlayerUnitHandle}" +
                    $" casterUnitHandle: {casterUnitHandle}" +
                    $" attachedTotemHandle: {attachedTotemHandle}" +
                    $" totemAuraData: {(totemAuraData != null ? totemAuraData.DebugName : "(null)")}" +
                    $" worldStateRo: {(worldStateRo != null ? "valid" : "(null)")}" +
                    $" assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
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
        /// The aura data is checked for validity but not passed to the damage lookup. The explicit
        /// check after the assert keeps the lookup from running on a half-filled context.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
        {
            paramAmount = 0;
            Log.Assert(LogGroups.Gameplay, IsValid());

            if (!IsValid())
                return false;

            // Entity slots get the local player, the caster, the attached totem and an invalid
            // handle in that order, with the preview type from Init. The first out value is
            // discarded and only the second becomes the amount.
            if (LocalizationContextHelper.TryGetLocalizationParameterActionDamage(param, localPlayerUnitHandle, casterUnitHandle, attachedTotemHandle, EntityHandle.InvalidEntity, damagePreviewType, worldStateRo, assetLibrary, out int _,
                    out paramAmount))
            {
                return true;
            }

            return false;
        }
    }
}
