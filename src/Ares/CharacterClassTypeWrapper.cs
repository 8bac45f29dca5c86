/*
 * Wraps a CharacterClassType in a serializable struct.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public struct CharacterClassTypeWrapper
	{
		public CharacterClassType characterClassType;

		public CharacterClassTypeWrapper(CharacterClassType setCharacterClassType)
		{
			characterClassType = setCharacterClassType;
		}

		/// <summary>
		/// Lets a CharacterClassType be passed wherever the wrapper is expected, without an
		/// explicit constructor call.
		/// </summary>
		public static implicit operator CharacterClassTypeWrapper(CharacterClassType setCharacterClassType)
		{
			return new CharacterClassTypeWrapper(setCharacterClassType);
		}
	}
}
