/*
 * Resolves localization parameters in equipment text into numbers or strings. A context is taken
 * from the generic pool and filled through Init, and the localization system then asks it for
 * replacement text or a plural amount. Replacement text first tries the integer chain and formats
 * a hit with n0, then falls back to an action parameter read as a string. Both paths refuse to
 * resolve anything and log an error unless the player, equipment data, equipment handle, world
 * state and asset library are all set.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class EquipmentDataLocalizationContext : ILocalizationParameterContext,
        IGenericPoolObjectOnRelease
    {
        public static UsingGenericPoolObject<EquipmentDataLocalizationContext> GetFromPool( EntityHandle setPlayerUnitHandle,
            EquipmentData setEquipmentData,
            EntityHandle setEquipmentHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out EquipmentDataLocalizationContext context )
        {
            UsingGenericPoolObject<EquipmentDataLocalizationContext> usingPoolObject = GenericPools.Get( out context );

            context.Init( setPlayerUnitHandle, setEquipmentData, setEquipmentHandle, setDamagePreviewType, setWorldStateRo, setAssetLibrary );

            return usingPoolObject;
        }

        /// <summary>
        /// Takes a pooled instance with every field cleared, so it fails IsValid and logs an error
        /// on each lookup until Init is called.
        /// </summary>
        public static UsingGenericPoolObject<EquipmentDataLocalizationContext> GetFromPool( out EquipmentDataLocalizationContext context )
        {
            UsingGenericPoolObject<EquipmentDataLocalizationContext> usingPoolObject = GenericPools.Get( out context );

            context.playerUnitHandle = EntityHandle.InvalidEntity;
            context.equipmentData = null;
            context.equipmentHandle = EntityHandle.InvalidEntity;
            context.damagePreviewType = DamagePreviewType.None;
            context.worldStateRo = null;
            context.assetLibrary = null;
            return usingPoolObject;
        }

        public void Init( EntityHandle setPlayerUnitHandle,
            EquipmentData setEquipmentData,
            EntityHandle setEquipmentHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary )
        {
            playerUnitHandle = setPlayerUnitHandle;
            equipmentData = setEquipmentData;
            equipmentHandle = setEquipmentHandle;
            damagePreviewType = setDamagePreviewType;
            worldStateRo = setWorldStateRo;
            assetLibrary = setAssetLibrary;
        }

        /// <summary>
        /// Drops the world state reference when the pool takes the object back; the other fields
        /// stay until the next Init or reset.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null;
        }

        /// <summary>
        /// All five fields are required; the damage preview type is not checked.
        /// </summary>
        private bool IsValid()
        {
            return playerUnitHandle.IsValid &&
                   equipmentData != null &&
                   equipmentHandle.IsValid &&
                   worldStateRo != null &&
                   assetLibrary != null;
        }

        /// <summary>
        /// Integer lookups run first, so a param that resolves both ways shows as a number such as
        /// 1,500 rather than as its string value. With an invalid context both lookups log an error
        /// before false is returned.
        /// </summary>
        public bool TryGetLocalizationParameterReplacementText( string param, out string paramValue )
        {
            paramValue = string.Empty;

            if ( TryGetLocalizationParameterPluralAmount( param, out int paramAmount ) )
            {
                paramValue = paramAmount.ToString( "n0" );
                return true;
            }

            if ( TryGetLocalizationParameterStringValue( param, out string paramString ) )
            {
                paramValue = paramString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries only the action param string lookup, which reads the asset library and does not
        /// use the world state.
        /// </summary>
        private bool TryGetLocalizationParameterStringValue( string param, out string result )
        {
            result = string.Empty;
            if ( !IsValid() )
            {
                Log.Error( LogGroups.Gameplay, string.Format( "Tried to get loc parameters when in an invalid state: playerUnitHandle: {0} equipmentData: {1} equipmentHandle: {2} worldStateRo: {3} assetLibrary: {4}",
                    playerUnitHandle,
                    equipmentData != null ? equipmentData.DebugName : "(null)",
                    equipmentHandle,
                    worldStateRo != null ? "valid" : "(null)",
                    assetLibrary != null ? "valid" : "(null)" ) );
                return false;
            }

            if ( LocalizationContextHelper.TryGetLocalizationParameterActionParamAsString( param, assetLibrary, out string outAmount ) )
            {
                result = outAmount;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Six lookups run in a fixed order and the first hit wins: action param, action damage,
        /// ability damage, status effect proc chance, status effect stat, then equipment stat.
        /// Moving a lookup changes which value a param gets when more than one lookup can resolve
        /// it.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount( string param, out int paramAmount )
        {
            paramAmount = 0;

            if ( !IsValid() )
            {
                Log.Error( LogGroups.Gameplay, string.Format( "Tried to get loc parameters when in an invalid state: playerUnitHandle: {0} equipmentData: {1} equipmentHandle: {2} worldStateRo: {3} assetLibrary: {4}",
                    playerUnitHandle,
                    equipmentData?.DebugName ?? "(null)",
                    equipmentHandle,
                    worldStateRo != null ? "valid" : "(null)",
                    assetLibrary != null ? "valid" : "(null)" ) );
                return false;
            }

            if ( LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }

            // The player unit fills both of the first two entity slots, and the two later entity
            // slots stay invalid.
            if ( LocalizationContextHelper.TryGetLocalizationParameterActionDamage( param,
                    playerUnitHandle,
                    playerUnitHandle,
                    EntityHandle.InvalidEntity,
                    EntityHandle.InvalidEntity,
                    damagePreviewType,
                    worldStateRo,
                    assetLibrary,
                    out paramAmount ) )
            {
                return true;
            }

            // An invalid ability-in-use handle is passed because this context holds none.
            if ( LocalizationContextHelper.TryGetLocalizationParameterAbilityDamage( param, playerUnitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, damagePreviewType, worldStateRo, assetLibrary, out paramAmount ) )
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

            if ( LocalizationContextHelper.TryGetLocalizationParameterEquipmentStat( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }

            return false;
        }

        private EquipmentData equipmentData;

        private DamagePreviewType damagePreviewType;

        private WorldState.IReadonly worldStateRo;

        private AssetLibrary assetLibrary;

        /// <summary>
        /// Both handles start invalid, so a fresh instance fails IsValid until Init runs.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;

        private EntityHandle equipmentHandle = EntityHandle.InvalidEntity;
    }
}
