/*
 * Asset that lists the connection descriptors of one type, supports lookup by Guid and repairs
 * Guids. OnValidate runs ResolveGuidConflicts whenever Unity validates the asset in the editor, so
 * each descriptor ends up with a non-empty Guid that is unique within the set.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[CreateAssetMenu(menuName = "Artemis/WorldEd/Connection Descriptor Set")]
	public class ConnectionDescriptorSet : BaseData
	{
		public ConnectionDescriptorType DescriptorType
		{
			get => _descriptorType;
			set => _descriptorType = value;
		}

		public List<ConnectionDescriptor> ConnectionDescriptors => _connectionDescriptors;

		[SerializeField]
		private ConnectionDescriptorType _descriptorType;

		[SerializeField]
		private List<ConnectionDescriptor> _connectionDescriptors = new List<ConnectionDescriptor>();

		/// <summary>
		/// Searches linearly and returns the first descriptor with a matching Guid, or null if none
		/// matches.
		/// </summary>
		public ConnectionDescriptor ConnectionDescriptorWithGuid(string guid)
		{
			foreach (var connectionDescriptor in _connectionDescriptors)
			{
				if (connectionDescriptor.Guid == guid)
				{
					return connectionDescriptor;
				}
			}

			return null;
		}

		void OnValidate()
		{
			ResolveGuidConflicts();
		}

		public void ResolveGuidConflicts()
		{
			HashSet<string> guidSet = new HashSet<string>();
			foreach (var connectionDescriptor in _connectionDescriptors)
			{
				// Example: Guids [a, "", a]. The first keeps a. The second is regenerated because
				// it is empty. The third is regenerated because a is already in the set. The first
				// holder of a Guid keeps it, and later duplicates get new ones.
				if (string.IsNullOrEmpty(connectionDescriptor.Guid) || guidSet.Contains(connectionDescriptor.Guid))
				{
					connectionDescriptor.RegenerateGuid();
				}

				guidSet.Add(connectionDescriptor.Guid);
			}
		}
	}
}
