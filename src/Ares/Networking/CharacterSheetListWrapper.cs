/*
 * Holds a list of character sheets. DeserializeDetails fans out to each sheet's own parsing, and
 * the abbreviated view hands the array out as narrow sheet interfaces.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class PendingPlayerRecord
	{
		public string operation        = "";
		public string playerRecordGuid = "";
	}
	
	
	public sealed class CharacterSheetListWrapper : IDeserializeDetails, CharacterSheetListWrapper.IAbbreviated
	{
		public interface IAbbreviated
		{
			IEnumerable<CharacterSheetWrapper.IAbbreviated> GetEnumerableCharactersAbbreviated();
		}

		public CharacterSheetWrapper[] characters = new CharacterSheetWrapper[0];

		public void DeserializeDetails()
		{
			foreach (CharacterSheetWrapper characterSheetWrapper in characters)
			{
				characterSheetWrapper.DeserializeDetails();
			}
		}

		/// <summary>
		/// Returns the array itself through IEnumerable covariance, so no copy is made and later
		/// changes to characters show through.
		/// </summary>
		public IEnumerable<CharacterSheetWrapper.IAbbreviated> GetEnumerableCharactersAbbreviated() { return characters; }
	}
}
