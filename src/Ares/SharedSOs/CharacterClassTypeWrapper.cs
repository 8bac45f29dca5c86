/*
 * Wraps a character class enum in a serializable struct; the implicit conversion lets a bare enum
 * value be passed wherever the wrapper is expected.
 */
using System;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public struct CharacterClassTypeWrapper {
		public CharacterClassType characterClassType;
		
		public CharacterClassTypeWrapper(CharacterClassType setCharacterClassType) {
			characterClassType = setCharacterClassType;
		}

		public static implicit operator CharacterClassTypeWrapper(CharacterClassType setCharacterClassType) {
			return new CharacterClassTypeWrapper(setCharacterClassType);
		}
	}
}
