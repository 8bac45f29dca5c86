// Stand-in for Unity Addressables (UnityEngine.AddressableAssets: Addressables, AssetReference,
// AssetReferenceT<T>, AssetReferenceSprite, AssetReferenceGameObject, AssetLabelReference): a
// reference keeps its AssetGUID; there is no content catalog, so a load completes at once: a TextAsset whose key names
// a file StreamingAssets/Addressables/<key>.json (the game data's ink stories, under their guids) holds that file's
// text, anything else is a blank placeholder object of the asked type (missing art is a blank placeholder). A GameObject
// placeholder is marked GameObject.isPlaceholder: asked for a component it lacks (GetComponent<T>()), it and its copies
// give a blank one.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string debugName = key != null ? key.ToString() : "null";
            string textPath = Path.Combine(Application.streamingAssetsPath, "Addressables", debugName + ".json");
            if (typeof(TObject) == typeof(TextAsset) && File.Exists(textPath))
            {
                return new AsyncOperationHandle<TObject>((TObject)(object)new TextAsset(File.ReadAllText(textPath)), AsyncOperationStatus.Succeeded, null, debugName);
            }
            object placeholder = CreatePlaceholder(typeof(TObject), debugName);
            if (placeholder == null)
            {
                return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed,
                    new InvalidOperationException("No placeholder can be made for " + typeof(TObject).Name + ": " + debugName), debugName);
            }
            return new AsyncOperationHandle<TObject>((TObject)placeholder, AsyncOperationStatus.Succeeded, null, debugName);
        }

        /// <summary>No catalog lists the assets under a label, so the list is empty.</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            // The callback is never called in this stub, unlike Unity's Addressables, which
            // invokes it once for each asset it loads under the key.
            return new AsyncOperationHandle<IList<TObject>>(new List<TObject>(), AsyncOperationStatus.Succeeded, null, key != null ? key.ToString() : "null");
        }

        /// <summary>No catalog lists the locations of a key, so the list is empty.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(new List<IResourceLocation>(), AsyncOperationStatus.Succeeded, null, key != null ? key.ToString() : "null");
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false)
        {
            // No copy is made here: the loaded placeholder itself becomes the instance, where
            // Unity instantiates a clone of the loaded prefab and keeps the loaded asset apart.
            AsyncOperationHandle<GameObject> handle = LoadAssetAsync<GameObject>(key);
            if (parent != null && handle.Result != null)
            {
                handle.Result.transform.SetParent(parent, instantiateInWorldSpace);
            }
            return handle;
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            AsyncOperationHandle<GameObject> handle = InstantiateAsync(key, parent, true);
            if (handle.Result != null)
            {
                handle.Result.transform.position = position;
                handle.Result.transform.rotation = rotation;
            }
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            handle.MarkReleased();
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null)
            {
                return false;
            }
            // Any non-null GameObject is destroyed in this stub, even one Addressables did not
            // instantiate, whereas Unity's version returns false for such an object and leaves it
            // alone.
            Object.Destroy(instance);
            return true;
        }

        /// <summary>
        /// A blank object of the asked type: an empty GameObject, a GameObject holding the asked
        /// component, a new ScriptableObject, or the type's own empty object.
        /// </summary>
        private static object CreatePlaceholder(Type type, string name)
        {
            Object placeholder;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                placeholder = new GameObject(name) { isPlaceholder = true };
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                placeholder = new GameObject(name) { isPlaceholder = true }.GetComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                placeholder = ScriptableObject.CreateInstance(type);
            }
            else if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                placeholder = (Object)Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
            if (placeholder != null)
            {
                placeholder.name = name;
            }
            return placeholder;
        }
    }

    [Serializable]
    public class AssetReference
    {
        private string m_AssetGUID = string.Empty;
        private AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? string.Empty;
        }

        public virtual string AssetGUID { get { return m_AssetGUID; } }

        public virtual object RuntimeKey { get { return m_AssetGUID; } }

        public virtual Object Asset { get { return m_Operation.Result as Object; } }

        public bool IsDone { get { return m_Operation.IsDone; } }

        public bool IsValid()
        {
            return m_Operation.IsValid();
        }

        public virtual bool RuntimeKeyIsValid()
        {
            return Guid.TryParse(m_AssetGUID, out _);
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = handle;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);
        }

        public virtual void ReleaseInstance(GameObject obj)
        {
            Addressables.ReleaseInstance(obj);
        }

        public virtual bool ValidateAsset(Object obj)
        {
            return true;
        }

        public virtual bool ValidateAsset(string path)
        {
            return true;
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }

        public AssetReferenceT(string guid) : base(guid) { }

        public new TObject Asset { get { return base.Asset as TObject; } }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            return LoadAssetAsync<TObject>();
        }

        public override bool ValidateAsset(Object obj)
        {
            return obj is TObject;
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject() { }

        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite() { }

        public AssetReferenceSprite(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetLabelReference
    {
        public string labelString { get; set; }

        public object RuntimeKey { get { return labelString ?? string.Empty; } }

        public bool RuntimeKeyIsValid()
        {
            return !string.IsNullOrEmpty(labelString);
        }
    }
}
