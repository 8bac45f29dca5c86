/*
 * Turns dotted localization keys into values read from game data. Each public method checks the
 * key's shape through TrySplitParam or one of the helpers built on it, looks up the data named by
 * the Guid part in the AssetLibrary, then reads a field, a proc chance or a stat entry, or runs a
 * damage prediction in AIIntentUISystemHelper. On a wrong shape, an unknown Guid or missing data,
 * each method returns false with its out values zero or empty, so a caller can try the methods one
 * after another until one matches. The shorter damage overloads fill in defaults and call the full
 * one.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    /// <summary>
    /// Parameters the localization contexts share. Each names its data by Guid in a dotted key, in
    /// any case, the way the contexts' own keys are dotted ("ability.damage", "stat.&lt;name&gt;"):
    /// "action.&lt;guid&gt;.paramInt" (paramInt2, paramPercent1, paramPercent2), "action.&lt;guid&gt;.paramString",
    /// "action.&lt;guid&gt;.damage", "ability.&lt;guid&gt;.damage", "statuseffect.&lt;guid&gt;.procchance",
    /// "statuseffect.&lt;guid&gt;.stat.&lt;stat name&gt;" and "equipment.&lt;guid&gt;.stat.&lt;stat name&gt;".
    /// </summary>
    public static class LocalizationContextHelper
    {
        /// <summary>
        /// Each key part is compared ignoring case, so "Action.x.DAMAGE" matches the same way as
        /// "action.x.damage".
        /// </summary>
        private const string ActionKey = "action";
        private const string AbilityKey = "ability";
        private const string StatusEffectKey = "statuseffect";
        private const string EquipmentKey = "equipment";
        private const string DamageKey = "damage";
        private const string ProcChanceKey = "procchance";
        private const string StatKey = "stat";

        /// <summary>
        /// For example, "action.&lt;guid&gt;.paramPercent1" splits into three parts; part 2 chooses
        /// GetParamPercent1 on the action found by part 1.
        /// </summary>
        public static bool TryGetLocalizationParameterActionParamAsInt( string param, AssetLibrary assetLibrary, out int paramAmount )
        {
            // Set first, so every false return leaves it at zero.
            paramAmount = 0;

            if ( !TrySplitParam( param, ActionKey, 3, out string[] strings ) )
            {
                return false;
            }

            string paramName = strings[ 2 ];
            bool isParamInt = paramName.Equals( "paramInt", StringComparison.OrdinalIgnoreCase );
            bool isParamInt2 = paramName.Equals( "paramInt2", StringComparison.OrdinalIgnoreCase );
            bool isParamPercent1 = paramName.Equals( "paramPercent1", StringComparison.OrdinalIgnoreCase );
            bool isParamPercent2 = paramName.Equals( "paramPercent2", StringComparison.OrdinalIgnoreCase );
            // Unknown parameter names are rejected before the library lookup, so they cost no
            // search.
            if ( !isParamInt && !isParamInt2 && !isParamPercent1 && !isParamPercent2 )
            {
                return false;
            }

            // Part 1 is the Guid; an unknown one fails here even when the parameter name is valid.
            if ( !assetLibrary.TryGetData( strings[ 1 ], out ActionData actionData ) )
            {
                return false;
            }

            // The check above ensures one flag is set, so GetParamPercent2 is reached only when
            // isParamPercent2 is true.
            paramAmount = isParamInt ? actionData.GetParamInt() :
                isParamInt2 ? actionData.GetParamInt2() :
                isParamPercent1 ? actionData.GetParamPercent1() :
                actionData.GetParamPercent2();
            return true;
        }

        public static bool TryGetLocalizationParameterActionParamAsString( string param, AssetLibrary assetLibrary, out string result )
        {
            result = string.Empty;

            // Short-circuit order matters: strings[2] is read only after the split has shown there
            // are exactly three parts.
            if ( !TrySplitParam( param, ActionKey, 3, out string[] strings ) || !strings[ 2 ].Equals( "paramString", StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            if ( !assetLibrary.TryGetData( strings[ 1 ], out ActionData actionData ) )
            {
                return false;
            }

            result = actionData.GetParamString();
            return true;
        }

        /// <summary>
        /// The chance of the status effect's first proc effect; false when it has none.
        /// </summary>
        public static bool TryGetLocalizationParameterStatusEffectProcChance( string param, AssetLibrary assetLibrary, out int paramAmount )
        {
            paramAmount = 0;

            // Requires exactly "statuseffect.<guid>.procchance", with part 2 equal to
            // ProcChanceKey.
            if ( !TrySplitParam( param, StatusEffectKey, 3, out string[] strings ) || !strings[ 2 ].Equals( ProcChanceKey, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            if ( !assetLibrary.TryGetData( strings[ 1 ], out StatusEffectData statusEffectData ) )
            {
                return false;
            }

            // A status effect that is found but has no proc effects still returns false.
            return TryGetProcChance( statusEffectData, out paramAmount );
        }

        /// <summary>
        /// Same key, answered from the given status effect without a lookup; false when the key names
        /// another one.
        /// </summary>
        public static bool TryGetLocalizationParameterStatusEffectProcChance( string param, StatusEffectData statusEffectData, out int paramAmount )
        {
            paramAmount = 0;

            // The null check comes first, so a missing status effect never reaches the key
            // parsing.
            if ( statusEffectData == null || !TrySplitParam( param, StatusEffectKey, 3, out string[] strings ) || !strings[ 2 ].Equals( ProcChanceKey, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // Guids are compared ignoring case; a key naming another status effect returns false
            // without a library lookup.
            if ( !strings[ 1 ].Equals( statusEffectData.Guid, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            return TryGetProcChance( statusEffectData, out paramAmount );
        }

        public static bool TryGetLocalizationParameterStatusEffectStat( string param, AssetLibrary assetLibrary, out int paramAmount )
        {
            paramAmount = 0;

            // The stat is resolved by name before the status effect is looked up, so an unknown
            // stat name fails early.
            if ( !TrySplitStatParam( param, StatusEffectKey, assetLibrary, out string dataId, out StatData statData ) )
            {
                return false;
            }

            if ( !assetLibrary.TryGetData( dataId, out StatusEffectData statusEffectData ) )
            {
                return false;
            }

            // Returns false when the status effect has no entry for that stat, even though both
            // were found.
            return TryGetStatEntryValue( statusEffectData.StatEntries, statData, out paramAmount );
        }

        public static bool TryGetLocalizationParameterEquipmentStat( string param, AssetLibrary assetLibrary, out int paramAmount )
        {
            paramAmount = 0;

            if ( !TrySplitStatParam( param, EquipmentKey, assetLibrary, out string dataId, out StatData statData ) )
            {
                return false;
            }

            if ( !assetLibrary.TryGetData( dataId, out EquipmentData equipmentData ) )
            {
                return false;
            }

            // Equipment stats come from its attribute stat entries, read with the same first-match
            // rule as status effects.
            return TryGetStatEntryValue( equipmentData.GetEquipmentAttributeStatEntries(), statData, out paramAmount );
        }

        /// <summary>
        /// The adjusted damage of the named action; see the overload with both amounts.
        /// </summary>
        public static bool TryGetLocalizationParameterActionDamage( string param,
            EntityHandle localPlayerUnitHandle,
            EntityHandle casterUnitHandle,
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitHandle,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int paramAmount )
        {
            // Discards the base amount and returns only the adjusted one.
            return TryGetLocalizationParameterActionDamage( param, localPlayerUnitHandle, casterUnitHandle, attachedUnitHandle, contextTargetUnitHandle, damagePreviewType, worldStateRo, assetLibrary, out int _, out paramAmount );
        }

        /// <summary>
        /// The action previewed on its own, with no ability or status effect behind it.
        /// </summary>
        public static bool TryGetLocalizationParameterActionDamage( string param,
            EntityHandle localPlayerUnitHandle,
            EntityHandle casterUnitHandle,
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitHandle,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount )
        {
            // Passes a stack count of 0, null ability and status effect data, and invalid instance
            // handles.
            return TryGetLocalizationParameterActionDamage( param, 0, localPlayerUnitHandle, casterUnitHandle, attachedUnitHandle, contextTargetUnitHandle, null,
                Handle<AbilityInUse>.Invalid, null, Handle<StatusEffect>.Invalid, damagePreviewType, worldStateRo, assetLibrary, out baseDamageAmount, out adjustedDamageAmount );
        }

        /// <summary>
        /// "action.&lt;guid&gt;.damage": the named action's predicted damage from the caster, as a preview.
        /// The local player's unit takes no part in it: the context target is the one named.
        /// </summary>
        public static bool TryGetLocalizationParameterActionDamage( string param,
            int stackCount,
            EntityHandle localPlayerUnitHandle,
            EntityHandle casterUnitHandle,
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitHandle,
            AbilityData abilityData,
            Handle<AbilityInUse> abilityInUseHandle,
            StatusEffectData statusEffectData,
            Handle<StatusEffect> statusEffectInstanceHandle,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount )
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;

            // A null world state or a key that does not resolve returns false before any damage is
            // calculated.
            if ( worldStateRo == null || !TryGetDamageParamData( param, ActionKey, assetLibrary, out ActionData actionData ) )
            {
                return false;
            }

            // Returns true whenever the key resolved; both amounts are whatever the prediction
            // writes.
            AIIntentUISystemHelper.CalculatePredictedDamageFromAction( casterUnitHandle, attachedUnitHandle, contextTargetUnitHandle, actionData, stackCount, abilityData, abilityInUseHandle, statusEffectData, statusEffectInstanceHandle, true, damagePreviewType, worldStateRo, assetLibrary, out baseDamageAmount, out adjustedDamageAmount, out _ );
            return true;
        }

        /// <summary>
        /// "ability.&lt;guid&gt;.damage": the named ability's adjusted damage as the unit would deal it,
        /// with no target. A unit that is not in the combat DB has no combat stats, so the param is
        /// reported as unmatched.
        /// </summary>
        public static bool TryGetLocalizationParameterAbilityDamage( string param,
            EntityHandle unitHandle,
            Handle<AbilityInUse> abilityInUseHandle,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int paramAmount )
        {
            paramAmount = 0;

            // The same key checks as for actions, but under the "ability" prefix and resolving to
            // AbilityData.
            if ( worldStateRo == null || !TryGetDamageParamData( param, AbilityKey, assetLibrary, out AbilityData abilityData ) )
            {
                return false;
            }

            if ( !worldStateRo.GetUnitCombatDBRo().GetHasEntity( unitHandle ) )
            {
                return false;
            }

            // The base amount is discarded; only the adjusted damage is reported.
            AIIntentUISystemHelper.CalculatePredictedDamageFromAbility( unitHandle, EntityHandle.InvalidEntity, abilityData, abilityInUseHandle, true, damagePreviewType, worldStateRo, assetLibrary, out int _, out paramAmount, out _ );
            return true;
        }

        /// <summary>
        /// "action.&lt;guid&gt;.damage" summed over the instances of the status effect on the attached
        /// unit, with the local player's unit as the damage context.
        /// </summary>
        public static bool TryGetLocalizationParameterStatusEffectActionDamage( string param,
            EntityHandle localPlayerUnitHandle,
            EntityHandle attachedUnitHandle,
            StatusEffectData statusEffectData,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount )
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;

            // Needs the status effect data as well as the world state; either one null returns
            // false.
            if ( worldStateRo == null || statusEffectData == null || !TryGetDamageParamData( param, ActionKey, assetLibrary, out ActionData actionData ) )
            {
                return false;
            }

            // The attached unit is passed first and the local player's unit second, which is a
            // different order from this method's own parameters.
            AIIntentUISystemHelper.CalculatePredictedDamageFromStatusEffectAction( attachedUnitHandle, localPlayerUnitHandle, statusEffectData, actionData, worldStateRo, assetLibrary, out baseDamageAmount, out adjustedDamageAmount, out _ );
            return true;
        }

        /// <summary>
        /// Splits "&lt;dataKey&gt;.&lt;...&gt;" into exactly numParts parts. The cheap prefix test rejects most
        /// params before the split allocates an array.
        /// </summary>
        private static bool TrySplitParam( string param, string dataKey, int numParts, out string[] strings )
        {
            strings = null;

            // A null or empty key fails here. The prefix test alone is not enough:
            // "actionX.<guid>.damage" passes it but fails the part-0 check below.
            if ( string.IsNullOrEmpty( param ) || !param.StartsWith( dataKey, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // Every dot splits, so a Guid or name that contains a dot yields too many parts and is
            // rejected by the count.
            strings = param.Split( '.' );
            // The count must match exactly; for example "equipment.<guid>.stat.a.b" has five parts
            // and is rejected when four are needed.
            return strings.Length == numParts && strings[ 0 ].Equals( dataKey, StringComparison.OrdinalIgnoreCase );
        }

        /// <summary>
        /// "&lt;dataKey&gt;.&lt;guid&gt;.stat.&lt;stat name&gt;", the stat found by name as the unit context finds it.
        /// </summary>
        private static bool TrySplitStatParam( string param, string dataKey, AssetLibrary assetLibrary, out string dataId, out StatData statData )
        {
            dataId = string.Empty;
            statData = null;

            // Needs four parts with part 2 equal to "stat"; part 3 is the stat name.
            if ( !TrySplitParam( param, dataKey, 4, out string[] strings ) || !strings[ 2 ].Equals( StatKey, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // The stat name is resolved through StatDataLookup; an unknown name fails the whole
            // key.
            if ( !StatDataLookup.TryGetStatDataByName( strings[ 3 ], assetLibrary, out statData ) )
            {
                return false;
            }

            // dataId is set only after every check has passed; on failure it stays empty.
            dataId = strings[ 1 ];
            return true;
        }

        private static bool TryGetDamageParamData<T>( string param, string dataKey, AssetLibrary assetLibrary, out T data ) where T : class
        {
            data = null;

            if ( !TrySplitParam( param, dataKey, 3, out string[] strings ) || !strings[ 2 ].Equals( DamageKey, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // Part 1 is the Guid; the result is that of the library lookup of type T, with data
            // left null until the lookup runs.
            return assetLibrary.TryGetData( strings[ 1 ], out data );
        }

        private static bool TryGetProcChance( StatusEffectData statusEffectData, out int paramAmount )
        {
            paramAmount = 0;

            // No proc effects means no chance to report, so the result is false with 0.
            if ( statusEffectData.ProcEffects.Count == 0 )
            {
                return false;
            }

            // Only the first proc effect counts; any later ones are ignored.
            paramAmount = statusEffectData.ProcEffects[ 0 ].ChanceToProc;
            return true;
        }

        /// <summary>
        /// The value of the first entry for the stat; false when no entry has it.
        /// </summary>
        private static bool TryGetStatEntryValue( System.Collections.Generic.IReadOnlyList<StatEntryData> statEntries, StatData statData, out int paramAmount )
        {
            paramAmount = 0;

            // Entries whose StatData is null are skipped. The search stops at the first match, so
            // a later duplicate entry for the same stat is never read.
            foreach ( StatEntryData statEntry in statEntries )
            {
                if ( statEntry.StatData != null && statEntry.StatData.Guid == statData.Guid )
                {
                    paramAmount = statEntry.Value;
                    return true;
                }
            }

            return false;
        }
    }
}
