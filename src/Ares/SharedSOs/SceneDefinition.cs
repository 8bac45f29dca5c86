/*
 * Stores a scene's name, path and three flags (persistent, base, chunk) in serialized fields read
 * through getter methods. Name and path can later be changed only through EditorOnlySetter, while
 * the flags are set by the five-argument constructor or by serialization.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains all of the metadata necessary for the scene manager to know about scenes that are in the scene pipeline.
    /// </summary>
    [Serializable]
    public sealed class SceneDefinition
    {
        [SerializeField]
        private string _sceneName = string.Empty;

        [SerializeField]
        private string _scenePath = string.Empty;

        [SerializeField]
        private bool _isPersistent;

        [SerializeField]
        private bool _isBaseScene;

        /// <summary>
        /// FormerlySerializedAs makes values saved under the old name _isBlueprintScene load into
        /// _isChunkScene; without it, existing assets would load this flag as false.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_isBlueprintScene")]
        private bool _isChunkScene;

        /// <summary>
        /// Keeps a parameterless constructor alongside the five-argument one, so instances can be
        /// created with the empty-string defaults.
        /// </summary>
        public SceneDefinition()
        {
        }

        public SceneDefinition(string setSceneName, string setScenePath, bool setIsPersistent, bool setIsBaseScene, bool setIsChunkScene)
        {
            _sceneName = setSceneName;
            _scenePath = setScenePath;
            _isPersistent = setIsPersistent;
            _isBaseScene = setIsBaseScene;
            _isChunkScene = setIsChunkScene;
        }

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

        public void SetSceneName(string sceneName)
        {
            EditorOnlySetter.Set(ref _sceneName, sceneName);
        }

        public void SetScenePath(string scenePath)
        {
            EditorOnlySetter.Set(ref _scenePath, scenePath);
        }
    }
}
