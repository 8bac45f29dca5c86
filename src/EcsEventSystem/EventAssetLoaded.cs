/*
 * Tells listeners that an asset loaded for an entity. It exposes the handle and asset name through
 * getter methods rather than properties. Create asserts both values, CreateCopy rebuilds through
 * Create, and the pool size figure is 1500.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAssetLoaded : Event<EventAssetLoaded>
    {
        private EntityHandle _entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts empty, so GetAssetName on an instance that never went through Create returns an
        /// empty string, not null.
        /// </summary>
        private string _assetName = string.Empty;
        
        public EntityHandle GetEntityHandle()
        {
            return _entityHandle;
        }

        public string GetAssetName()
        {
            return _assetName;
        }
        
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 1500; // This gets instantiated a lot when loading
        }

        public static EventAssetLoaded Create(EntityHandle entityHandle, string assetName)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            // IsNullOrWhiteSpace rejects null, empty and blank names alike; for example, "  "
            // fails the check.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(assetName),
                "Expected assetName to be valid");

            var result = GetFromPool<EventAssetLoaded>();
            result._entityHandle = entityHandle;
            result._assetName = assetName;
            return result;
        }

        public override Event CreateCopy()
        {
            return Create(_entityHandle, _assetName);
        }

        public override string ToString()
        {
            // Example output: EventAssetLoaded-<handle>-<assetName>, with no field labels, unlike
            // the unit events.
            return $"{nameof(EventAssetLoaded)}-{_entityHandle}-{_assetName}";
        }
    }
}
