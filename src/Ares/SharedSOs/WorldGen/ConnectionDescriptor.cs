/*
 * A single connection descriptor: a Guid and name, a colour, fixed-point spawn, trigger and fence
 * radii, an editor display size, and a stage gameplay tag. The Guid is the only value that code
 * can change, through RegenerateGuid, which ConnectionDescriptorSet calls for empty or repeated
 * Guids.
 */
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[System.Serializable]
	public class ConnectionDescriptor : IConnectionDescriptor
	{
		public string Guid => _guid;
		public string Name => _name;

		public ConnectionColor Color => _color;

		public StageGameplayTagData StageGameplayTagData => _stageGameplayTagData;

		public void RegenerateGuid()
		{
			// Replaces the Guid with a new one from the asset Guid provider. Any string that held
			// the old Guid no longer matches this descriptor.
			_guid = LansaLix.GuidProvider.Asset.CreateGuid(false);
		}

		[SerializeField]
		private string _guid = string.Empty;

		[SerializeField]
		private string _name = string.Empty;

		[SerializeField]
		private ConnectionColor _color;

		public FixWrapper SpawnRadius => _spawnRadius;
		public FixWrapper TriggerRadius => _triggerRadius;
		public FixWrapper FenceRadius => _fenceRadius;

		/// <summary>
		/// The editor width and height are serialized but have no property here.
		/// </summary>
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
	}
}
