/*
 * Resolves localization parameters for text tied to a player unit rather than to a particular
 * ability or item. It can be built directly through its constructors or taken from the generic
 * pool, and both routes fill it through Init. Replacement text tries the integer lookup chain
 * first and formats a hit with n0, then falls back to an action parameter read as a string. The
 * integer chain runs the same six lookups in the same order as the equipment context.
 */
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class GenericLocalizationContext : ILocalizationParameterContext, IGenericPoolObjectOnRelease
    {
        /// <summary>
        /// Leaves the handle invalid and the asset library null, so lookups log an error until Init
        /// is called.
        /// </summary>
        public GenericLocalizationContext()
        {
        }

        public GenericLocalizationContext( EntityHandle setPlayerUnitHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary )
        {
            Init( setPlayerUnitHandle, setDamagePreviewType, setWorldStateRo, setAssetLibrary );
        }

        public static UsingGenericPoolObject<GenericLocalizationContext> GetFromPool( EntityHandle setPlayerUnitHandle,
            DamagePreviewType setDamagePreviewType,
            WorldState.IReadonly setWorldStateRo,
            AssetLibrary setAssetLibrary,
            out GenericLocalizationContext context )
        {
            UsingGenericPoolObject<GenericLocalizationContext> usingPoolObject = GenericPools.Get( out context );

            context.Init( setPlayerUnitHandle, setDamagePreviewType, setWorldStateRo, setAssetLibrary );

            return usingPoolObject;
        }
        
        /// <summary>
        /// Clears only the asset library, which is enough to make IsValid false, so lookups log an
        /// error until Init fills the instance again.
        /// </summary>
        public static UsingGenericPoolObject<GenericLocalizationContext> GetFromPool(
            out GenericLocalizationContext context )
        {
            UsingGenericPoolObject<GenericLocalizationContext> usingPoolObject =
                GenericPools.Get( out context );

            context.assetLibrary = null;
            return usingPoolObject;
        }

        public void Init( EntityHandle setPlayerUnitHandle, DamagePreviewType setDamagePreviewType, WorldState.IReadonly setWorldStateRo, AssetLibrary setAssetLibrary )
        {
            playerUnitHandle = setPlayerUnitHandle;
            damagePreviewType = setDamagePreviewType;
            assetLibrary = setAssetLibrary;
            worldStateRo = setWorldStateRo;
        }

        /// <summary>
        /// Requires only a valid player handle and an asset library; the world state is reported in
        /// the log but not checked here.
        /// </summary>
        private bool IsValid()
        {
            return playerUnitHandle.IsValid && assetLibrary != null;
        }

        /// <summary>
        /// A param that resolves as an integer shows as a number, for example 2500 as 2,500 in an
        /// en-US culture, before any string lookup is tried. When the context is invalid, both
        /// lookups log an error.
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

        private bool TryGetLocalizationParameterStringValue( string param, out string result )
        {
            result = string.Empty;
            if ( !IsValid() )
            {
                Log.Error( LogGroups.Gameplay, string.Format( "Tried to get loc parameters when in an invalid state: playerUnitHandle: {0} worldStateRo: {1} assetLibrary: {2}",
                    playerUnitHandle,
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
        /// The first hit wins across action param, action damage, ability damage, proc chance,
        /// status effect stat and equipment stat, so reordering changes the result for params that
        /// more than one lookup accepts.
        /// </summary>
        public bool TryGetLocalizationParameterPluralAmount( string param, out int paramAmount )
        {
            paramAmount = 0;

            if ( !IsValid() )
            {
                Log.Error( LogGroups.Gameplay, string.Format( "Tried to get loc parameters when in an invalid state: playerUnitHandle: {0} worldStateRo: {1} assetLibrary: {2}",
                    playerUnitHandle,
                    worldStateRo != null ? "valid" : "(null)",
                    assetLibrary != null ? "valid" : "(null)" ) );
                return false;
            }

            if ( LocalizationContextHelper.TryGetLocalizationParameterActionParamAsInt( param, assetLibrary, out paramAmount ) )
            {
                return true;
            }
            
            // The player unit fills both leading entity slots, and the two later entity slots stay
            // invalid.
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

            // This context holds no ability in use, so the invalid handle is passed.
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
        
        /// <summary>
        /// Drops the world state reference when the pool takes the object back; the player handle,
        /// preview type and asset library stay set.
        /// </summary>
        public void OnReleaseGenericPoolObject()
        {
            worldStateRo = null;
        }

        private AssetLibrary assetLibrary;

        private DamagePreviewType damagePreviewType;

        private WorldState.IReadonly worldStateRo;

        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
    }
}
