/*
 * Groups one or more index-based bindings under a display label text. The supplied list is copied,
 * so later changes to the caller's list do not affect the entry.
 */
using System.Collections.Generic;

namespace LansaLix
{
	public sealed class KeybindEntry
	{
		private readonly List<KeyBindingByIndex> bindings;

		private readonly string nameReplacementText;

		public string NameReplacementText
		{
			get
			{
				return nameReplacementText;
			}
		}

		public IReadOnlyList<KeyBindingByIndex> Bindings
		{
			get
			{
				return bindings;
			}
		}

		public KeyBindingByIndex FirstBinding
		{
			get
			{
				return bindings[0];
			}
		}

		public KeybindEntry(string setNameReplacementText, IReadOnlyList<KeyBindingByIndex> setBindings)
		{
			// FirstBinding reads element 0, so an entry is expected to have at least one binding.
			Log.Assert(LogGroups.Inputs, setBindings.Count > 0);
			nameReplacementText = setNameReplacementText;
			bindings = new List<KeyBindingByIndex>(setBindings);
		}
	}
}
