/*
 * Acts as a localization parameter context for generic items but resolves no parameters:
 * replacement text comes back empty and plural amounts come back as zero, with false in both
 * cases. Like the other contexts it is taken from the generic pool, and the plural lookup asserts
 * that an item and a valid item handle were set.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class GenericItemDataLocalizationContext : ILocalizationParameterContext
    {
        public static UsingGenericPoolObject<GenericItemDataLocalizationContext> GetFromPool( IItemable setItemData,
            EntityHandle setItemHandle,
            out GenericItemDataLocalizationContext context )
        {
            UsingGenericPoolObject<GenericItemDataLocalizationContext> usingPoolObject = GenericPools.Get( out context );

            context.Init( setItemData, setItemHandle );

            return usingPoolObject;
        }

        /// <summary>
        /// Clears both fields, so a plural lookup on this instance fails its assertion until Init
        /// is called.
        /// </summary>
        public static UsingGenericPoolObject<GenericItemDataLocalizationContext> GetFromPool( out GenericItemDataLocalizationContext context )
        {
            UsingGenericPoolObject<GenericItemDataLocalizationContext> usingPoolObject = GenericPools.Get( out context );

            context.itemData = null;
            context.itemHandle = EntityHandle.InvalidEntity;
            return usingPoolObject;
        }

        public void Init( IItemable setItemData, EntityHandle setItemHandle )
        {
            itemData = setItemData;
            itemHandle = setItemHandle;
        }

        private bool IsValid()
        {
            return itemData != null && itemHandle.IsValid;
        }

        /// <summary>
        /// Every param is reported as unresolved, whatever the item.
        /// </summary>
        public bool TryGetLocalizationParameterReplacementText( string param, out string paramValue )
        {
            paramValue = string.Empty;
            return false;
        }

        public bool TryGetLocalizationParameterPluralAmount( string param, out int paramAmount )
        {
            paramAmount = 0;
            Log.Assert( LogGroups.Gameplay, IsValid(), "" );
            return false;
        }

        private IItemable itemData;
        
        private EntityHandle itemHandle = EntityHandle.InvalidEntity;
    }
}
