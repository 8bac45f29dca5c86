/*
 * A socket in a chunk or in socket content: a named point with position, rotation and world
 * transform that matches content by its connection descriptors. It also has the flags
 * allowNoValidContent and requireUniqueContentInChunk. The value constructors copy the descriptor
 * array into a new one and set every field except worldTransform.
 */
using System_Array = System.Array;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[Serializable]
	[LocalizeGenerateDataKeys]
	public class Socket
	{
		/// <summary>
		/// Defaults give a new socket an empty name and an empty descriptor array instead of null.
		/// </summary>
		public string name = string.Empty;
		public string[] connectionDescriptors = new string[0];
		public FixVec2Wrapper position;
		public FixWrapper rotation;
		public bool allowNoValidContent;
		public bool requireUniqueContentInChunk;
		public FixedPointy.FixTrans2 worldTransform;

		public Socket()
		{
		}

		public Socket(string setName, string[] setConnectionDescriptors, FixVec2Wrapper setPosition, FixWrapper setRotation, bool setAllowNoValidContent, bool setRequireUniqueContentInChunk)
		{
			name = setName;
			// Reads Length first, so a null descriptor array throws.
			connectionDescriptors = new string[setConnectionDescriptors.Length];
			System_Array.Copy(setConnectionDescriptors, connectionDescriptors, setConnectionDescriptors.Length);
			position = setPosition;
			rotation = setRotation;
			allowNoValidContent = setAllowNoValidContent;
			requireUniqueContentInChunk = setRequireUniqueContentInChunk;
		}

		/// <summary>
		/// The copy owns its own descriptor array, so editing one socket's descriptors leaves the
		/// other's unchanged.
		/// </summary>
		public Socket(Socket toCopy)
		{
			name = toCopy.name;
			connectionDescriptors = new string[toCopy.connectionDescriptors.Length];
			System_Array.Copy(toCopy.connectionDescriptors, connectionDescriptors, connectionDescriptors.Length);
			position = toCopy.position;
			rotation = toCopy.rotation;
			allowNoValidContent = toCopy.allowNoValidContent;
			requireUniqueContentInChunk = toCopy.requireUniqueContentInChunk;
		}
	}
}
