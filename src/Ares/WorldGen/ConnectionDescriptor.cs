/*
 * Serializable descriptor entry kept in a ConnectionDescriptorSet. It holds a GUID string, a name,
 * a color, an editor visualization size, spawn, trigger and fence radii, and stage gameplay tag
 * data, all private and read through properties. The GUID starts as an empty string and is
 * replaced only by RegenerateGuid.
 */
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [System.Serializable]
    public class ConnectionDescriptor : IConnectionDescriptor
    {
        [SerializeField]
        private string _guid = string.Empty;
        [SerializeField]
        private string _name = string.Empty;
        [SerializeField]
        private ConnectionColor _color;

        public string Guid => _guid;
        public string Name => _name;
        public ConnectionColor Color => _color;

        [SerializeField]
        private float _editorVisualizationWidth;
        [SerializeField]
        private float _editorVisualizationHeight;
        [SerializeField]
        private FixWrapper _spawnRadius;
        [SerializeField]
        private FixWrapper _triggerRadius;
        [SerializeField]
        private FixWrapper _fenceRadius;
        [SerializeField]
        private StageGameplayTagData _stageGameplayTagData;
        public StageGameplayTagData StageGameplayTagData => _stageGameplayTagData;
        
        /// <summary>
        /// Overwrites the stored GUID with one from GuidProvider.Asset. ConnectionDescriptorSet
        /// calls this for empty or repeated GUIDs.
        /// </summary>
        public void RegenerateGuid() => _guid = GuidProvider.Asset.CreateGuid(isTemporary: false);

        public FixWrapper SpawnRadius => _spawnRadius;
        public FixWrapper TriggerRadius => _triggerRadius;
        public FixWrapper FenceRadius => _fenceRadius;
    }
}
