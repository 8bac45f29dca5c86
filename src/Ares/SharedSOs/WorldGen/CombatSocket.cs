/*
 * Serializable combat socket: a named point with descriptors, tags, position, rotation and a world
 * transform. The value constructors copy the descriptor and tag arrays into new arrays, so a
 * socket does not share them with its source. No constructor sets worldTransform.
 */
using System_Array = System.Array;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[Serializable]
	[LocalizeGenerateDataKeys]
	public sealed class CombatSocket
	{
		public string name;
		public string[] connectionDescriptors;
		public string[] tags;
		public FixVec2Wrapper position;
		public FixWrapper rotation;
		public FixedPointy.FixTrans2 worldTransform;

		public CombatSocket()
		{
		}

		public CombatSocket(string setName, string[] setConnectionDescriptors, string[] setTags, FixVec2Wrapper setPosition, FixWrapper setRotation)
		{
			name = setName;
			// Reads Length on both array arguments before copying, so passing null for either one
			// throws.
			connectionDescriptors = new string[setConnectionDescriptors.Length];
			System_Array.Copy(setConnectionDescriptors, connectionDescriptors, setConnectionDescriptors.Length);
			tags = new string[setTags.Length];
			System_Array.Copy(setTags, tags, setTags.Length);
			position = setPosition;
			rotation = setRotation;
		}

		public CombatSocket(CombatSocket toCopy)
		{
			name = toCopy.name;
			connectionDescriptors = new string[toCopy.connectionDescriptors.Length];
			// The copy length comes from the new array, which has the same length as the source,
			// so the whole source array is copied. A null array on toCopy throws.
			System_Array.Copy(toCopy.connectionDescriptors, connectionDescriptors, connectionDescriptors.Length);
			tags = new string[toCopy.tags.Length];
			System_Array.Copy(toCopy.tags, tags, tags.Length);
			position = toCopy.position;
			rotation = toCopy.rotation;
		}
		
		public override string ToString()
		{
			// Produces a label such as "CombatSocket:Arena_Left".
			return $"{nameof(CombatSocket)}:" + name;
		}

	}
}
