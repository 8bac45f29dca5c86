using System;
using LansaLix.SharedDataLoader.UnityEngine;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization.ObjectFactories;

namespace LansaLix.SharedDataLoader
{
    /// <summary>
    /// Supplies the pre-existing asset instance to the deserializer once, then falls back to
    /// ordinary construction.
    /// </summary>
    public sealed class AssetObjectFactory : IObjectFactory
    {
        private UnityAsset _assetBeingDeserialized;
        private IObjectFactory _defaultObjectFactory;
        private bool _hasCreatedMainAsset;
        
        public AssetObjectFactory(UnityAsset assetBeingDeserialized, DefaultObjectFactory defaultObjectFactory)
        {
            _assetBeingDeserialized = assetBeingDeserialized;
            _defaultObjectFactory = defaultObjectFactory;
        }

        /// <summary>
        /// Type equality is exact, so a derived or base type of the asset never receives the stub.
        /// </summary>
        public object Create(Type type)
        {
            // only return the asset being deserialized the first time
            // because there are references to this type, and each reference
            // shouldn't creat another instance from its own object factory
            if (!_hasCreatedMainAsset && _assetBeingDeserialized.GetType() == type)
            {
                _hasCreatedMainAsset = true;
                return _assetBeingDeserialized;
            }
            
            return _defaultObjectFactory.Create(type);
        }
    }
}
