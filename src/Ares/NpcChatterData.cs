/*
 * Sets up NPC chatter as a list of player record conditions alongside a list of chatter lists.
 * Each chatter list has a chatter type and lines of localized text, and each line carries a
 * show-once flag. Every collection is exposed as the live mutable list. The lists and each line's
 * text start empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public class NpcChatterData
	{
		[SerializeField]
		private List<PlayerRecordCondition> conditions = new List<PlayerRecordCondition>();

		[SerializeField]
		private List<NpcChatterList> chatterLists = new List<NpcChatterList>();

		public List<PlayerRecordCondition> Conditions => conditions;
		public List<NpcChatterList> ChatterLists => chatterLists;
	}

	[System.Serializable]
	public class NpcChatterLine
	{
		[SerializeField]
		[Localize]
		private string text = string.Empty;

		[SerializeField]
		private bool showOnlyOnce = false;

		public string Text => text;
		public bool ShowOnlyOnce => showOnlyOnce;
	}

	[System.Serializable]
	public class NpcChatterList
	{
		[SerializeField]
		private NpcChatterType chatterType;

		[SerializeField]
		private List<NpcChatterLine> lines = new List<NpcChatterLine>();

		public NpcChatterType ChatterType => chatterType;
		public List<NpcChatterLine> Lines => lines;
	}
}
