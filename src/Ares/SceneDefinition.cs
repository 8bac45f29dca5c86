/*
 * Describes one scene by its name and path, with flags marking it as persistent, as a base scene
 * or as a chunk scene. Values come from serialization or the five-argument constructor. The name
 * and path can be changed later only through EditorOnlySetter.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class SceneDefinition 
    {
        [SerializeField] private string _sceneName = string.Empty;
        [SerializeField] private string _scenePath = string.Empty;
        [SerializeField] private bool _isPersistent = false;
        [SerializeField] private bool _isBaseScene;
        /// <summary>
        /// FormerlySerializedAs makes data saved under the old field name load into _isChunkScene,
        /// so existing assets keep their flag.
        /// </summary>
        [FormerlySerializedAs("_isBlueprintScene")] 
        [SerializeField] private bool _isChunkScene;

        public string GetSceneName()
        {
            return _sceneName;
        }

        public string GetScenePath()
        {
            return _scenePath;
        }

        public bool IsPersistent()
        {
            return _isPersistent;
        }
        
        public bool IsBaseScene()
        {
            return _isBaseScene;
        }
        
        public bool IsChunkScene()
        {
            return _isChunkScene;
        }
        
        /// <summary>
        /// Writes go through EditorOnlySetter.Set rather than direct assignment; the path setter
        /// below does the same.
        /// </summary>
        public void SetSceneName(string sceneName)
        {
            EditorOnlySetter.Set(ref _sceneName, sceneName);
        }

        public void SetScenePath(string scenePath)
        {
            EditorOnlySetter.Set(ref _scenePath, scenePath);
        }
        
        public SceneDefinition()
        {
        }

        /// <summary>
        /// Copies all five values as given, without validation; an empty or null name or path is
        /// stored unchanged.
        /// </summary>
        public SceneDefinition(string setSceneName, string setScenePath, bool setIsPersistent, bool setIsBaseScene, bool setIsChunkScene)
        {
            _sceneName = setSceneName;
            _scenePath = setScenePath;
            _isPersistent = setIsPersistent;
            _isBaseScene = setIsBaseScene;
            _isChunkScene = setIsChunkScene;
        }
    }
}
