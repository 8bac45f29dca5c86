/*
 * Resolves localization parameters in an ability's description text into numbers for the UI. A
 * context is taken from the generic pool and filled through Init. The localization system then
 * asks it for either a formatted replacement string or a plain integer used to pick plural forms.
 * Both requests first try parameters that come from related assets, which need only the asset
 * library. Failing that, they fall back to damage values computed from the world state for the
 * ability owner, and useBaseAmount picks between base and adjusted damage for the replacement
 * text.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class AbilityDataLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        /// <summary>
        /// Chooses whether replacement text shows base or adjusted damage; Init resets it to false,
        /// so call this after Init or GetFromPool.
        /// </summary>
        public void SetUseBaseAmount( bool setUseBaseAmount )
        {
            useBaseAmount = setUseBaseAmount;
        }

        /// <summary>
        /// Takes a pooled instance and fills it through Init; the instance comes back through the
        /// out parameter and the pool wrapper is the return value.
        /// </summary>
        public static UsingGenericPoolObject<AbilityDataLocalizationContext> GetFromPool( AbilityData setAbilityData,
            WorldHandle.Handle<WorldHandle.AbilityInUse> setAbilityInUseHandle,
            EntityHandle setLocalPlayerUnitHandle,
            EntityHandle setAbilityOwnerUnitHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            ILocalizationSystem setLocalizationRo,
            AssetLibrary setAssetLibrary,
            out AbilityDataLocalizationContext context )
        {
            UsingGenericPoolObject<AbilityDataLocalizationContext> usingPoolObject =
                GenericPools.Get( out context );

            context.Init( setAbilityData,
                setAbilityInUseHandle,
                setLocalPlayerUnitHandle,
                setAbilityOwnerUnitHandle,
                setDamagePreviewType,
                setWorldStateRo,
                setLocalizationRo,
                setAssetLibrary );

            return usingPoolObject;
        }

        /// <summary>
        /// Takes a pooled instance with its ability, owner, world state, localization system and
        /// asset library cleared, so IsValid is false and damage lookups log an error until Init is
        /// called.
        /// </summary>
        public static UsingGenericPoolObject<AbilityDataLocalizationContext> GetFromPool(
            out AbilityDataLocalizationContext context )
        {
            UsingGenericPoolObject<AbilityDataLocalizationContext> usingPoolObject =
                GenericPools.Get( out context );

            context.abilityData = null;
            context.abilityOwnerUnitHandle = EntityHandle.InvalidEntity;
            context.damagePreviewType = DamagePreviewType.None;
            context.worldStateRo = null;
            context.localizationRo = null;
            context.assetLibrary = null;
            context.useBaseAmount = false;
            return usingPoolObject;
        }

        public void Init( AbilityData setAbilityData,
            WorldHandle.Handle<WorldHandle.AbilityInUse> setAbilityInUseHandle,
            EntityHandle setLocalPlayerUnitHandle,
            EntityHandle setAbilityOwnerUnitHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            ILocalizationSystem setLocalizationRo,
            AssetLibrary setAssetLibrary )
        {
            abilityData = setAbilityData;
            abilityInUseHandle = setAbilityInUseHandle;
            localPlayerUnitHandle = setLocalPlayerUnitHandle;
            abilityOwnerUnitHandle = setAbilityOwnerUnitHandle;
            damagePreviewType = setDamagePreviewType;
            worldStateRo = setWorldStateRo;
            localizationRo = setLocalizationRo;
            assetLibrary = setAssetLibrary;
            useBaseAmount = false;
        }

        /// <summary>
        /// Drops the world state reference when the pool takes the object back, so a pooled context
        /// does not hold onto it; other fields stay until the next Init or reset.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null;
        }

        /// <summary>
        /// All six references must be set before world-based damage lookups run; the ability-in-use
        /// handle and preview type are not checked, so an invalid ability-in-use handle is
        /// accepted.
        /// </summary>
        private bool IsValid()
        {
            return
                abilityData != null &&
                localPlayerUnitHandle.IsValid &&
                abilityOwnerUnitHandle.IsValid &&
                worldStateRo != null &&
                localizationRo != null &&
                assetLibrary != null;
        }

        /// <summary>
        /// Related-object parameters are tried before damage, so a param both can resolve gets the
        /// related value. Either way the number is formatted with n0 and placed into the localized
        /// ability.damage.formatstring; for example, 1234 becomes 1,234 in an en-US culture before
        /// substitution.
        /// </summary>
        public bool TryGetLocalizationParameterReplacementText( string param, out string paramValue )
        {
            paramValue = "";

            if ( TryGetRelatedObjectParameter( param, out int relatedObjectRelatedAmount ) )
            {
                paramValue = string.Format( LocalizationSystemHelper.LocalizeSafe( localizationRo, LocalizationSystemHelper.GetReplacementStringKeyFromName( localizationRo, "ability.damage.formatstring" ) ),
                    relatedObjectRelatedAmount.ToString( "n0" ) );
                return true;
            }

            // With useBaseAmount false the adjusted value is shown, so base 40 and adjusted 52
            // displays 52.
            if ( TryGetLocalizationParameterPluralAmountImpl( param, out int setBaseAbilityDamage, out int setAdjustedAbilityDamage ) )
            {
                string baseOrAdjusted = useBaseAmount ? setBaseAbilityDamage.ToString( "n0" ) : setAdjustedAbilityDamage.ToString( "n0" );
                paramValue = string.Format( LocalizationSystemHelper.LocalizeSafe( localizationRo, LocalizationSystemHelper.GetReplacementStringKeyFromName( localizationRo, "ability.damage.formatstring" ) ),
                    baseOrAdjusted );
                return true;
            }

            return false;
        }

        /// <summary>
        /// For damage params the base amount is returned and the adjusted one is discarded, so
        /// useBaseAmount has no effect on the plural count.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount( string param, out int paramAmount )
        {
            if ( TryGetRelatedObjectParameter( param, out paramAmount ) )
            {
                return true;
            }

            if ( TryGetLocalizationParameterPluralAmountImpl( param, out paramAmount, out int _ ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries action param, status effect proc chance, then status effect stat, stopping at the
        /// first hit; these read only the asset library and are not gated by IsValid.
        /// </summary>
        private bool TryGetRelatedObjectParameter( string param, out int paramAmount )
        {
            if ( LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }

            if ( LocalizationContextHelper.TryGetLocalizationParameterStatusEffectProcChance( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }

            if ( LocalizationContextHelper.TryGetLocalizationParameterStatusEffectStat( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both outs start at zero, and an invalid context returns before anything else writes
        /// them.
        /// </summary>
        private bool TryGetLocalizationParameterPluralAmountImpl( string param, out int baseDamageAmount, out int adjustedDamageAmount )
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;

            if ( !IsValid() )
            {
                Log.Error( LogGroups.Gameplay, string.Format( "Tried to get loc parameters when in an invalid state: abilityOwnerUnitHandle: {0} abilityData: {1} worldStateRo: {2} assetLibrary: {3}",
                    abilityOwnerUnitHandle,
                    abilityData?.DebugName ?? "(null)",
                    worldStateRo != null ? "valid" : "(null)",
                    assetLibrary != null ? "valid" : "(null)" ) );
                return false;
            }

            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            
            // A recognized action damage param is resolved here, before the ability.damage name
            // check below; the two later entity slots are passed as invalid.
            if ( LocalizationContextHelper.TryGetLocalizationParameterActionDamage( param,
                    localPlayerUnitHandle,
                    abilityOwnerUnitHandle,
                    EntityHandle.InvalidEntity,
                    EntityHandle.InvalidEntity,
                    damagePreviewType,
                    worldStateRo,
                    assetLibrary,
                    out baseDamageAmount,
                    out adjustedDamageAmount ) )
            {
                return true;
            }

            // A cheap prefix test before Split allocates; any param not starting with ability,
            // ignoring case, stops here.
            if ( !param.StartsWith( ( "ability" ), System.StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // Only the exact two-part name ability.damage matches, ignoring case: Ability.Damage
            // passes, ability.damage.bonus splits into three parts and fails, and abilityx.damage
            // fails the first-part test.
            string[] strings = param.Split( '.' );
            if ( strings.Length != 2 || !strings[ 0 ].Equals( "ability", System.StringComparison.OrdinalIgnoreCase ) || !strings[ 1 ].Equals( "damage", System.StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }
            
            // The owner must have an entry in the unit combat DB before a prediction is attempted;
            // otherwise no amount is produced.
            if( !unitCombatDbRo.GetHasEntity( abilityOwnerUnitHandle ) ) return false;

            // Predicts damage for the whole ability with an invalid target entity and the stored
            // ability-in-use handle; the third out is ignored.
            AIIntentUISystemHelper.CalculatePredictedDamageFromAbility( abilityOwnerUnitHandle, EntityHandle.InvalidEntity, abilityData, abilityInUseHandle, true, damagePreviewType, worldStateRo, assetLibrary, out baseDamageAmount, out adjustedDamageAmount, out _ );
            return true;
        }

        private AbilityData abilityData;

        private DamagePreviewType damagePreviewType;

        private WorldState.IReadonly worldStateRo;

        private ILocalizationSystem localizationRo;

        private AssetLibrary assetLibrary;

        private bool useBaseAmount;

        private WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;

        /// <summary>
        /// Both unit handles start invalid, so a fresh instance fails IsValid until Init sets them.
        /// </summary>
        private EntityHandle localPlayerUnitHandle = EntityHandle.InvalidEntity;

        private EntityHandle abilityOwnerUnitHandle = EntityHandle.InvalidEntity;
    }
}
