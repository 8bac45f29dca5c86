/*
 * Resolves named parameters in localized text about a unit, using a pooled context that holds the
 * local player's unit, the described unit, a damage-preview mode, an asset library and a read-only
 * world state. Contexts come from GenericPools through GetFromPool, either fully initialized or
 * partly cleared for a later Init. TryGetLocalizationParameterReplacementText tries numeric
 * lookups first and string lookups second. The numeric path tries unit stats, action parameters,
 * action damage, ability damage, status-effect proc chance, status-effect stats and equipment
 * stats in that order, and the first match wins. Both paths log an error and fail until both
 * handles, the library and the world state are all set.
 */
using System;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
   public sealed class UnitEntityLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
   {
      /// <summary>
      /// Both handles start invalid, so IsValid fails until Init supplies real ones.
      /// </summary>
      private EntityHandle localPlayerUnitHandle = EntityHandle.InvalidEntity;
      private EntityHandle unitEntHandle = EntityHandle.InvalidEntity;
      private DamagePreviewType damagePreviewType;
      private AssetLibrary assetLibrary;

      private WorldState.IReadonly worldStateRo;

      /// <summary>
      /// The returned wrapper owns the pooled instance; the context is initialized before it is
      /// handed back.
      /// </summary>
      public static UsingGenericPoolObject<UnitEntityLocalizationContext> GetFromPool(EntityHandle setLocalPlayerUnitHandle, EntityHandle setUnitEntHandle, DamagePreviewType setDamagePreviewType, AssetLibrary setAssetLibrary, WorldState.IReadonly worldStateRo, out UnitEntityLocalizationContext context)
      {
         var result = GenericPools.Get(out context);
         context.Init(setLocalPlayerUnitHandle, setUnitEntHandle, setDamagePreviewType, setAssetLibrary, worldStateRo);
         return result;
      }

      /// <summary>
      /// Clears the described unit, preview type, library and world state, but leaves
      /// localPlayerUnitHandle as the pooled instance held it; lookups fail until Init is called.
      /// </summary>
      public static UsingGenericPoolObject<UnitEntityLocalizationContext> GetFromPool(out UnitEntityLocalizationContext context)
      {
         var result = GenericPools.Get(out context);
         context.unitEntHandle = EntityHandle.InvalidEntity;
         context.damagePreviewType = DamagePreviewType.None;
         context.assetLibrary = null;
         context.worldStateRo = null;
         return result;
      }

      public void Init(EntityHandle setLocalPlayerUnitHandle, EntityHandle setUnitEntHandle, DamagePreviewType setDamagePreviewType, AssetLibrary setAssetLibrary, WorldState.IReadonly setWorldStateRo)
      {
         localPlayerUnitHandle = setLocalPlayerUnitHandle;
         unitEntHandle = setUnitEntHandle;
         damagePreviewType = setDamagePreviewType;
         assetLibrary = setAssetLibrary;
         worldStateRo = setWorldStateRo;
      }


      /// <summary>
      /// Only the world-state reference is dropped on release; the other fields keep their values
      /// until the next Init or GetFromPool.
      /// </summary>
      public void OnReleaseGenericPoolObject()
      {
         worldStateRo = null;
      }

      /// <summary>
      /// damagePreviewType is not checked, so a None preview still counts as valid.
      /// </summary>
      private bool IsValid()
      {
         return localPlayerUnitHandle.IsValid
             && unitEntHandle.IsValid
             && assetLibrary != null
             && worldStateRo != null;
      }

      public bool TryGetLocalizationParameterReplacementText(string param, out string paramValue)
      {
         paramValue = "";
         if (TryGetLocalizationParameterPluralAmount(param, out var intValue))
         {
            // The n0 format groups digits and shows no decimals in the current culture; for
            // example, 12345 becomes 12,345 under an English culture.
            paramValue = intValue.ToString("n0");
            return true;
         }

         // Strings are tried only when no numeric value matched, so a parameter that resolves both
         // ways is shown as a number.
         if (TryGetLocalizationParameterStringValue(param, out var stringValue))
         {
            paramValue = stringValue;
            return true;
         }

         return false;
      }

      private bool TryGetLocalizationParameterStringValue(string param, out string result)
      {
         result = string.Empty;

         if (!IsValid())
         {
            Log.Error(LogGroups.Gameplay, $"Tried to get loc parameters when in an invalid state: unitEntHandle: {unitEntHandle} worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
            return false;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsString(param, assetLibrary, out string actionParamString))
         {
            result = actionParamString;
            return true;
         }

         return false;
      }

      public bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount)
      {
         paramAmount = 0;

         if (!IsValid())
         {
            Log.Error(LogGroups.Gameplay, $"Tried to get loc parameters when in an invalid state: unitEntHandle: {unitEntHandle} worldStateRo: {(worldStateRo != null ? "valid" : "(null)")} assetLibrary: {(assetLibrary != null ? "valid" : "(null)")}");
            return false;
         }

         if (TryGetLocalizationParameterStatPluralAmount(param, out paramAmount))
         {
            return true;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt(param, assetLibrary, out paramAmount))
         {
            return true;
         }

         // Both damage lookups get invalid handles for the extra entity arguments and for the
         // ability in use.
         if (LocalizationContextHelper.TryGetLocalizationParameterActionDamage(param, localPlayerUnitHandle, unitEntHandle, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, damagePreviewType, worldStateRo, assetLibrary, out paramAmount))
         {
            return true;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterAbilityDamage(param, unitEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, damagePreviewType, worldStateRo, assetLibrary, out paramAmount))
         {
            return true;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance(param, assetLibrary, out paramAmount))
         {
            return true;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterStatusEffectStat(param, assetLibrary, out paramAmount))
         {
            return true;
         }

         if (LocalizationContextHelper.TryGetLocalizationParameterEquipmentStat(param, assetLibrary, out paramAmount))
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Accepts only two-part names where the first part is "stat", compared case-insensitively.
      /// Example: "Stat.Armor" looks up the stat named Armor and returns the unit's functional
      /// value for its Guid, while "stats" or "stat.a.b" fail.
      /// </summary>
      private bool TryGetLocalizationParameterStatPluralAmount(string param, out int paramAmount)
      {
         paramAmount = 0;

         // The combat database is read before the name checks; the caller's IsValid check has
         // already ensured worldStateRo is not null.
         var combatDbRo = worldStateRo.GetUnitCombatDBRo();

         if (!param.StartsWith("stat", StringComparison.OrdinalIgnoreCase))
         {
            return false;
         }

         string[] paramParts = param.Split('.');
         if (paramParts.Length != 2 || !paramParts[0].Equals("stat", StringComparison.OrdinalIgnoreCase))
         {
            return false;
         }

         if (!StatDataLookup.TryGetStatDataByName(paramParts[1], assetLibrary, out var result))
         {
            return false;
         }

         // Fails when the combat database has no entry for the unit.
         if (!combatDbRo.GetHasEntity(unitEntHandle))
         {
            return false;
         }

         paramAmount = combatDbRo.GetFunctionalStat(unitEntHandle, result.Guid);
         return true;
      }
   }
}
