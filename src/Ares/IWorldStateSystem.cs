using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Write access to world state. Every entity added through RegisterEntity should later be
    /// removed through UnregisterEntity.
    /// </summary>
    public interface IWorldStateSystem : IWorldStateSystemReadonly
    {
        /// <summary>
        /// A nested read-only lookup from an entity to its item data id, plus the type that data
        /// has.
        /// </summary>
        public interface IHasItemDataReadonly
        {
            /// <summary>
            /// With expectToFind set to false, a missing entity is an expected case rather than an
            /// error.
            /// </summary>
            string GetItemDataId(EntityHandle entHandle, bool expectToFind = true);
            System.Type GetItemDataType();
        }

        /// <summary>
        /// Marks the system that holds an entity type's item data, the one EntityTypeExtensions
        /// looks up for each entity type.
        /// </summary>
        public interface IHasItemData : IHasItemDataReadonly
        {
        }
        
        //Actions
        void RegisterEntity(EntityHandle entHandle);
        void UnregisterEntity(EntityHandle entHandle);
    }

    public interface IWorldStateSystemReadonly
    {
        /// <summary>
        /// The read-only side of the interface. It only reports whether an entity is registered.
        /// </summary>
        bool GetHasEntity(EntityHandle entHandle);
    }
}
