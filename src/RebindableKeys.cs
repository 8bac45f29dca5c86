/*
 * Declares the fixed list of player-rebindable actions. Each Entry pairs a bracketed label key
 * with one or more name-based bindings. Movement uses MoveInDir four times with binding names up,
 * down, left and right. World click and camera drag each group two inputs, a held form and a
 * down/click form, under one label. Every other entry binds one input with an empty binding name.
 */
using System.Collections.Generic;

namespace LansaLix
{
	public static class RebindableKeys
	{
		public sealed class Entry
		{
			private readonly List<KeyBindingByName> bindings;

			private readonly string nameReplacementText;

			public string NameReplacementText
			{
				get
				{
					return nameReplacementText;
				}
			}

			public IReadOnlyList<KeyBindingByName> Bindings
			{
				get
				{
					return bindings;
				}
			}

			public KeyBindingByName FirstBinding
			{
				get
				{
					return bindings[0];
				}
			}

			/// <summary>
			/// Taking the first binding separately means every entry has at least one binding, so
			/// FirstBinding's index 0 exists. The list is sized exactly to the total count.
			/// </summary>
			public Entry(string setNameReplacementText, KeyBindingByName firstBinding, params KeyBindingByName[] otherBindings)
			{
				nameReplacementText = setNameReplacementText;
				bindings = new List<KeyBindingByName>(otherBindings.Length + 1);
				bindings.Add(firstBinding);
				bindings.AddRange(otherBindings);
			}

			/// <summary>
			/// Prints only the first binding. For example, the world click entry prints
			/// WorldClickHeld- with an empty binding name.
			/// </summary>
			public override string ToString()
			{
				return FirstBinding.ToString();
			}
		}

		/// <summary>
		/// The declared size must equal the number of initializers, so adding an entry means
		/// changing 32. Some label keys differ from their input names: FriendsScreen maps to
		/// PartyInviteScreen, and DisplayDetails maps to Info.
		/// </summary>
		public static Entry[] Entries { get; } = new Entry[32]
		{
			new Entry("[KeyRemapLabel_MovementUp]", new KeyBindingByName(GameInputName.MoveInDir, "up")),
			new Entry("[KeyRemapLabel_MovementDown]", new KeyBindingByName(GameInputName.MoveInDir, "down")),
			new Entry("[KeyRemapLabel_MovementLeft]", new KeyBindingByName(GameInputName.MoveInDir, "left")),
			new Entry("[KeyRemapLabel_MovementRight]", new KeyBindingByName(GameInputName.MoveInDir, "right")),
			new Entry("[KeyRemapLabel_WorldClick]", new KeyBindingByName(GameInputName.WorldClickHeld, ""), new KeyBindingByName(GameInputName.WorldClickDown, "")),
			new Entry("[KeyRemapLabel_CancelTargeting]", new KeyBindingByName(GameInputName.CancelTargetingHeld, "")),
			new Entry("[KeyRemapLabel_ResetPosition]", new KeyBindingByName(GameInputName.ResetPosition, "")),
			new Entry("[KeyRemapLabel_InteractClosest]", new KeyBindingByName(GameInputName.InteractClosest, "")),
			new Entry("[KeyRemapLabel_KeyboardCycleInteractables]", new KeyBindingByName(GameInputName.KeyboardCycleInteractables, "")),
			new Entry("[KeyRemapLabel_Ability1]", new KeyBindingByName(GameInputName.Ability1, "")),
			new Entry("[KeyRemapLabel_Ability2]", new KeyBindingByName(GameInputName.Ability2, "")),
			new Entry("[KeyRemapLabel_Ability3]", new KeyBindingByName(GameInputName.Ability3, "")),
			new Entry("[KeyRemapLabel_Ability4]", new KeyBindingByName(GameInputName.Ability4, "")),
			new Entry("[KeyRemapLabel_Ability5]", new KeyBindingByName(GameInputName.Ability5, "")),
			new Entry("[KeyRemapLabel_EndTurn]", new KeyBindingByName(GameInputName.EndTurn, "")),
			new Entry("[KeyRemapLabel_DisplayFullInfo]", new KeyBindingByName(GameInputName.DisplayFullInfo, "")),
			new Entry("[KeyRemapLabel_CameraDrag]", new KeyBindingByName(GameInputName.CameraDragHeld, ""), new KeyBindingByName(GameInputName.CameraDragClick, "")),
			new Entry("[KeyRemapLabel_Ping]", new KeyBindingByName(GameInputName.PingClickDown, "")),
			new Entry("[KeyRemapLabel_DisplayDetails]", new KeyBindingByName(GameInputName.Info, "")),
			new Entry("[KeyRemapLabel_AdvanceDialogue]", new KeyBindingByName(GameInputName.AdvanceDialogue, "")),
			new Entry("[KeyRemapLabel_StatDetailsScreen]", new KeyBindingByName(GameInputName.StatDetailsScreen, "")),
			new Entry("[KeyRemapLabel_LogbookScreen]", new KeyBindingByName(GameInputName.LogbookScreen, "")),
			new Entry("[KeyRemapLabel_CosmeticsScreen]", new KeyBindingByName(GameInputName.CosmeticsScreen, "")),
			new Entry("[KeyRemapLabel_LevelPassScreen]", new KeyBindingByName(GameInputName.LevelPassStoreScreen, "")),
			new Entry("[KeyRemapLabel_EmoteScreen]", new KeyBindingByName(GameInputName.EmotePlayScreen, "")),
			new Entry("[KeyRemapLabel_FeedbackScreen]", new KeyBindingByName(GameInputName.Feedback, "")),
			new Entry("[KeyRemapLabel_EscapeScreen]", new KeyBindingByName(GameInputName.EscapeScreen, "")),
			new Entry("[KeyRemapLabel_FriendsScreen]", new KeyBindingByName(GameInputName.PartyInviteScreen, "")),
			new Entry("[KeyRemapLabel_PartyDetailsScreen]", new KeyBindingByName(GameInputName.PartyDetailsScreen, "")),
			new Entry("[KeyRemapLabel_ChatPageUp]", new KeyBindingByName(GameInputName.ChatPageUp, "")),
			new Entry("[KeyRemapLabel_ChatPageDown]", new KeyBindingByName(GameInputName.ChatPageDown, "")),
			new Entry("[KeyRemapLabel_ChatTabSettings]", new KeyBindingByName(GameInputName.ChatTabSettings, ""))
		};
	}
}
