/*
 * A creatable data asset holding a list of SceneDefinition entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "SceneDefinitionData", menuName = "Artemis/SceneDefinitionData")]
    public sealed class SceneDefinitionData : BaseData
    {
        /// <summary>
        /// Returns the live list, so callers that modify it change the asset's contents.
        /// </summary>
        public List<SceneDefinition> GetSceneDefinitions()
        {
            return _sceneDefinitions;
        }

        [SerializeField] private List<SceneDefinition> _sceneDefinitions = new List<SceneDefinition>();
    }
}
