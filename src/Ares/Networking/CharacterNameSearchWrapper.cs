/*
 * Search result mapping string keys to matching character sheets; it starts as an empty
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public class CharacterNameSearchWrapper
	{
		public Dictionary<string, CharacterSheetWrapper> matches = new Dictionary<string, CharacterSheetWrapper>();
	}
}
