/*
 * Converts GameInputName values to and from uint symbol hashes through a shared CoreSymbolTable,
 * and sorts input names into groups: those that carry pointer data, those that are remappable UI
 * clicks, and those that can be applied to a screen. GetSymbolHash builds the hash from the enum
 * member's ToString text, and SymbolHashToInputName maps a hash back through the table.
 * GetSymbolHash reuses one static CoreSymbol, so each call overwrites the value left by the
 * previous call.
 */
namespace LansaLix
{
	public static class GameInputNameExtensions
	{
		public static EnumValuesCache<GameInputName> valuesCache = new EnumValuesCache<GameInputName>();

		/// <summary>
		/// Hash-to-name table. SymbolHashToInputName looks names up here, and GetSymbolHashCodes
		/// returns its hash list.
		/// </summary>
		public static CoreSymbolTable<GameInputName> symbolTable = new CoreSymbolTable<GameInputName>();

		/// <summary>
		/// One scratch instance shared by every GetSymbolHash call. Its value only holds until the
		/// next call.
		/// </summary>
		private static readonly CoreSymbol _symbolTemp = new CoreSymbol();

		/// <summary>
		/// The int is reinterpreted bit for bit as uint, so a negative value from GetSymbolHashInt
		/// returns to the same hash; for example, -1 becomes 0xFFFFFFFF. failureValue is passed to
		/// the table lookup as its fallback.
		/// </summary>
		public static GameInputName SymbolHashToInputName(this int inputNameHash, GameInputName failureValue)
		{
			GameInputName result;
			GameInputNameExtensions.symbolTable.TryGetValue((uint)inputNameHash, out result, failureValue);
			return result;
		}

		/// <summary>
		/// The hash comes from the member's name text, not its numeric value. Renaming an enum
		/// member changes its hash; renumbering does not.
		/// </summary>
		public static uint GetSymbolHash(this GameInputName inputName)
		{
			GameInputNameExtensions._symbolTemp.Set(inputName.ToString());
			return GameInputNameExtensions._symbolTemp.value;
		}

		/// <summary>
		/// Hashes above int.MaxValue come out negative here. SymbolHashToInputName casts them back
		/// to the same uint.
		/// </summary>
		public static int GetSymbolHashInt(this GameInputName inputName)
		{
			return (int)inputName.GetSymbolHash();
		}

		/// <summary>
		/// The receiver is not read. Any input name returns the whole table's hash list.
		/// </summary>
		public static uint[] GetSymbolHashCodes(this GameInputName inputName)
		{
			return GameInputNameExtensions.symbolTable.GetSymbolHashCodes();
		}

		/// <summary>
		/// True for exactly ten names: the click-style presses (Click, RightClick, PingClickDown,
		/// ConsumeItemClickDown), pointer enter/exit and the four drag events. Every other name,
		/// including None, returns false.
		/// </summary>
		public static bool HasPointerData(this GameInputName inputName)
		{
			switch (inputName)
			{
				case GameInputName.PingClickDown:
				case GameInputName.ConsumeItemClickDown:
				case GameInputName.RightClick:
				case GameInputName.Click:
				case GameInputName.PointerEnter:
				case GameInputName.PointerExit:
				case GameInputName.DragBegin:
				case GameInputName.Drag:
				case GameInputName.DragEnd:
				case GameInputName.DragDropped:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Only Click and RightClick pass. ConsumeItemClickDown and PingClickDown also carry
		/// pointer data but are excluded here.
		/// </summary>
		public static bool IsRemappableUIClick(this GameInputName inputName)
		{
			return inputName == GameInputName.Click || inputName == GameInputName.RightClick;
		}

		/// <summary>
		/// Names not listed, such as MoveInDir, WorldClickHeld and None, return false. A newly
		/// added GameInputName is excluded until it is listed here.
		/// </summary>
		public static bool CanBeAppliedToScreen(this GameInputName inputName)
		{
			switch (inputName)
			{
					case GameInputName.Submit:
					case GameInputName.Cancel:
					case GameInputName.Click:
					case GameInputName.RightClick:
					case GameInputName.PointerEnter:
					case GameInputName.PointerExit:
					case GameInputName.NavEnter:
					case GameInputName.NavExit:
					case GameInputName.DragBegin:
					case GameInputName.Drag:
					case GameInputName.DragEnd:
					case GameInputName.DragDropped:
					case GameInputName.Select:
					case GameInputName.Deselect:
					case GameInputName.Ability1:
					case GameInputName.Ability2:
					case GameInputName.Ability3:
					case GameInputName.Ability4:
					case GameInputName.Ability5:
					case GameInputName.Chat:
					case GameInputName.ChatSlash:
					case GameInputName.DebugConsole:
					case GameInputName.StatDetailsScreen:
					case GameInputName.CosmeticsScreen:
					case GameInputName.LogbookScreen:
					case GameInputName.EmotePlayScreen:
					case GameInputName.LevelPassStoreScreen:
					case GameInputName.EscapeScreen:
					case GameInputName.PingClickDown:
					case GameInputName.Feedback:
					case GameInputName.ChatPageUp:
					case GameInputName.ChatPageDown:
					case GameInputName.DebugTakeScreenshot:
					case GameInputName.EndTurn:
					case GameInputName.ChatTabSettings:
					case GameInputName.Info:
					case GameInputName.AdvanceDialogue:
					case GameInputName.PartyInviteScreen:
					case GameInputName.PartyDetailsScreen:
					case GameInputName.ConsumeItemClickDown:
					case GameInputName.InteractClosest:
					case GameInputName.RightStickGeneric:
					case GameInputName.LBGeneric:
					case GameInputName.RBGeneric:
					case GameInputName.BGeneric:
					case GameInputName.SelectHUD:
					case GameInputName.RTGeneric:
					case GameInputName.XGeneric:
					case GameInputName.AGeneric:
					case GameInputName.YGeneric:
					case GameInputName.Navigate:
					case GameInputName.DPadUpGeneric:
					case GameInputName.DPadDownGeneric:
					case GameInputName.LTGeneric:
					case GameInputName.RadialMenu:
					case GameInputName.LeftStickGeneric:
					case GameInputName.R3Generic:
					case GameInputName.L3Generic:
					case GameInputName.SkipCutscene:
				{
					return true;
				}
				default:
					return false;
			}
		}
	}
}
