using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains a list of the definitions of scenes that are part of your scene pipeline.
    /// </summary>
    [CreateAssetMenu(fileName = "SceneDefinitionData", menuName = "Artemis/SceneDefinitionData")]
    public sealed class SceneDefinitionData : BaseData
    {
        /// <summary>
        /// Returns the asset's own list, not a copy, so changes made by callers alter this data.
        /// </summary>
        public List<SceneDefinition> GetSceneDefinitions()
        {
            return _sceneDefinitions;
        }

        [SerializeField]
        private List<SceneDefinition> _sceneDefinitions = new List<SceneDefinition>();
    }
}
