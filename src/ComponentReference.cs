using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LansaLix
{
    // The ComponentReference is just like the AssetReference class, except that it carries specific functionality that allows users to specifically
    // load assets that are components such as MonoBehaviours. This can make load/instantiate operations simpler as extracting the referenced 
    // component is handled internally by the class. This particular reference will extract the any TComponent components from the loaded GameObject.
    // The ComponentReference can be used in the inspector similar to an AssetReference, and assets can be referenced using their addressable GUIDs.
    // When assigned, an extra validation step will search for the desired component inside of an asset.
    [Serializable]
    public class ComponentReference<TComponent> : AssetReference
    {
        public ComponentReference() { }
        public ComponentReference(string guid) : base(guid) { }

        /// <summary>
        /// Calls Instantiate on the addressables system and returns an instance of TComponent that is on the root game object just like the built in instantiate method.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public AsyncOperationHandle<TComponent> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            // Chains onto the GameObject instantiate so that the resulting handle gives the root's
            // TComponent. Release it with ReleaseInstance so the instance is freed too.
            return Addressables.ResourceManager.CreateChainOperation(base.InstantiateAsync(position, rotation, parent), GameObjectReady);
        }

        /// <summary>
        /// Calls InstantiateAsync on the addressables system and returns an instance of TComponent that is on the root game object just like the built in instantiate method.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="instantiateInWorldSpace"></param>
        /// <returns></returns>
        public AsyncOperationHandle<TComponent> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.ResourceManager.CreateChainOperation(base.InstantiateAsync(parent, instantiateInWorldSpace), GameObjectReady);
        }

        /// <summary>
        /// Calls LoadAssetAsync on the addressables system and returns an instance of TComponent that is on the root game object.
        /// </summary>
        /// <returns></returns>
        public AsyncOperationHandle<TComponent> LoadAssetAsync()
        {
            return Addressables.ResourceManager.CreateChainOperation(base.LoadAssetAsync<GameObject>(), GameObjectReady);
        }

        /// <summary>
        /// GetComponent only searches the root object; if TComponent is missing, the completed
        /// operation holds null rather than failing.
        /// </summary>
        AsyncOperationHandle<TComponent> GameObjectReady(AsyncOperationHandle<GameObject> arg)
        {
            var component = arg.Result.GetComponent<TComponent>(); 
            return Addressables.ResourceManager.CreateCompletedOperation(component, string.Empty);
        }

        /// <summary>
        /// Checks that the given asset is not null and has TComponent on it.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool ValidateAsset(UnityEngine.Object obj)
        {
            // Rejects non-GameObject assets and prefabs whose root lacks TComponent, which limits
            // what the inspector accepts.
            GameObject go = obj as GameObject;
            return go != null && go.GetComponent<TComponent>() != null;
        }

        /// <summary>
        /// Validation by path is not supported; always returns false.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public override bool ValidateAsset(string path)
        {
            return false;
        }

        /// <summary>
        /// Releases an instance created from this class, releasing its game object and the operation handle.
        /// </summary>
        /// <param name="op"></param>
        public void ReleaseInstance(AsyncOperationHandle<TComponent> op)
        {
            // The GameObject instance is released first, reached through the component, and then
            // the chain handle. A null result, or a TComponent that is not a Component, skips the
            // instance release.
            Component component = op.Result as Component;
            if (component != null)
            {
                Addressables.ReleaseInstance(component.gameObject);
            }                
            Addressables.Release(op);
        }
    }
}
