/*
 * Asset that pairs a list of socket contents with one Standard connection descriptor string. The
 * list is handed out directly, so edits made through it change the asset.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[CreateAssetMenu(menuName = "Artemis/WorldEd/Socket Content Set")]
	public class SocketContentSet : BaseData
	{
		public List<SocketContent> SocketContents => _socketContents;

		public string ConnectionDescriptor => _connectionDescriptor;

		[SerializeField]
		private List<SocketContent> _socketContents;
		[ConnectionDescriptorReference(ConnectionDescriptorType.Standard)]
		[SerializeField]
		private string _connectionDescriptor;
	}
}
