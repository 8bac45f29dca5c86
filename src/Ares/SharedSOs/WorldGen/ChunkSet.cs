/*
 * Asset that groups chunks in a serialized list. The Chunks property hands out that list directly,
 * so edits made through it change the asset.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[CreateAssetMenu(menuName = "Artemis/WorldEd/Chunk Set")]
	public class ChunkSet : BaseData
	{
		[SerializeField]
		private List<Chunk> _chunks;
		public List<Chunk> Chunks => _chunks;
	}
}
