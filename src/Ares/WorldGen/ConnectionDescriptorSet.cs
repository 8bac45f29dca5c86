/*
 * Asset holding connection descriptors of one ConnectionDescriptorType, with lookup by GUID
 * string. Whenever Unity validates the asset, empty or repeated descriptor GUIDs are replaced with
 * newly created ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Connection Descriptor Set")]
    public class ConnectionDescriptorSet : BaseData
    {
        [SerializeField]
        private List<ConnectionDescriptor> _connectionDescriptors = new List<ConnectionDescriptor>();

        [SerializeField]
        private ConnectionDescriptorType _descriptorType;

        public ConnectionDescriptorType DescriptorType
        {
            get => _descriptorType;
            set => _descriptorType = value;
        }

        public List<ConnectionDescriptor> ConnectionDescriptors => _connectionDescriptors;

        /// <summary>
        /// Returns the first descriptor whose Guid equals the argument by ordinal string
        /// comparison, or null when none does.
        /// </summary>
        public ConnectionDescriptor ConnectionDescriptorWithGuid(string guid)
        {
            foreach (ConnectionDescriptor aConnectionDescriptor in _connectionDescriptors)
            {
                if (aConnectionDescriptor.Guid == guid)
                {
                    return aConnectionDescriptor;
                }
            }
            return null;
        }

        void OnValidate()
        {
            ResolveGuidConflicts();
        }

        /// <summary>
        /// Earlier entries keep their GUID. For GUIDs x, y, x only the third entry is regenerated,
        /// and its new value is recorded so later entries are checked against it too.
        /// </summary>
        public void ResolveGuidConflicts()
        {
            HashSet<string> foundSoFar = new HashSet<string>();
            foreach (ConnectionDescriptor aConnectionDescriptor in _connectionDescriptors)
            {
                if (string.IsNullOrEmpty(aConnectionDescriptor.Guid) || foundSoFar.Contains(aConnectionDescriptor.Guid))
                {
                    aConnectionDescriptor.RegenerateGuid();
                }
                foundSoFar.Add(aConnectionDescriptor.Guid);
            }
        }
    }
}
