/*
 * Holds one named argument of a localized message in a compact JSON form, with its kind stored as
 * the int value of ArgType. The CreateArg overloads assert that the MsgLocArg descriptor declares
 * the matching kind and store bool and int values as text. GetBool, GetInt and TryGetLocalizedText
 * check the stored kind first, then parse the text or return the nested localized text. On any
 * mismatch they log an error and fall back.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace LansaLix.Ares.Networking
{
	[System.Serializable]
	public sealed class MsgLocalizedTextArg
	{
		public enum ArgType
		{
			None,
			Bool,
			Int,
			String,
			LocText
		}

		[JsonProperty("nam")]
		public string name = "";
		[JsonProperty("typ")]
		public int type;
		[JsonProperty("val")]
		public string value = "";
		[JsonProperty("vlc")]
		public MsgLocalizedText valueLoc;

		public static MsgLocalizedTextArg CreateArg(MsgLocArg name, bool value)
		{
			Log.Assert(LogGroups.Localization, name.GetArgType() == ArgType.Bool, "", LogOptions.None);
			// bool.ToString writes "True" or "False", which the bool.TryParse in GetBool reads
			// back.
			return new MsgLocalizedTextArg {
				type = (int)ArgType.Bool,
				name = name.GetArgName(),
				value = value.ToString()
			};
		}

		public static MsgLocalizedTextArg CreateArg(MsgLocArg name, int value)
		{
			Log.Assert(LogGroups.Localization, name.GetArgType() == ArgType.Int, "", LogOptions.None);
			return new MsgLocalizedTextArg {
				type = (int)ArgType.Int,
				name = name.GetArgName(),
				value = value.ToString()
			};
		}

		public static MsgLocalizedTextArg CreateArg(MsgLocArg name, string value)
		{
			Log.Assert(LogGroups.Localization, name.GetArgType() == ArgType.String, "", LogOptions.None);
			return new MsgLocalizedTextArg {
				type = (int)ArgType.String,
				name = name.GetArgName(),
				value = value
			};
		}

		public static MsgLocalizedTextArg CreateArg(MsgLocArg name, MsgLocalizedText value)
		{
			Log.Assert(LogGroups.Localization, name.GetArgType() == ArgType.String, "", LogOptions.None);
			return new MsgLocalizedTextArg {
				type = (int)ArgType.LocText,
				name = name.GetArgName(),
				valueLoc = value
			};
		}

		/// <summary>
		/// A key becomes a nested MsgLocalizedText argument and anything else becomes a plain
		/// string argument; a missing value logs an error and yields an empty string argument.
		/// </summary>
		public static MsgLocalizedTextArg CreateArg(MsgLocArg name, LocTextOrKey value)
		{
			if (value.value is null) {
				Log.Error(LogGroups.Localization, $"Failed to set MsgLocArg {name} to LocTextOrKey because no value was set");
				return CreateArg(name, string.Empty);
			}
			
			return value.isKey ? CreateArg(name, MsgLocalizedText.Create(value.value)) : CreateArg(name, value.value);
		}

		public bool GetBool(bool failureValue)
		{
			if (type != (int)ArgType.Bool)
			{
				Log.Error(LogGroups.Localization, $"LocalizedTextArg.GetBool: Can't get a bool out of type {type}");
				return failureValue;
			}

			// For example "True" yields true, while "yes" fails to parse, logs an error and
			// returns failureValue.
			if (bool.TryParse(value, out var result))
			{
				return result;
			}

			Log.Error(LogGroups.Localization, "LocalizedTextArg.GetBool: Unable to parse bool: [DDI] " + name + ": " + value);
			return failureValue;
		}

		public int GetInt(int failureValue)
		{
			if (type != (int)ArgType.Int)
			{
				Log.Error(LogGroups.Localization, $"LocalizedTextArg.GetInt: Can't get an int out of type {type}");
				return failureValue;
			}

			if (int.TryParse(value, out var result))
			{
				return result;
			}
			
			Log.Error(LogGroups.Localization, "LocalizedTextArg.GetInt: Unable to parse int: [DDI] " + name + ": " + value);
			return failureValue;
		}

		public bool TryGetLocalizedText(out MsgLocalizedText localizedTextResult)
		{
			localizedTextResult = null;
			
			if (type != (int)ArgType.LocText) {
				Log.Error(LogGroups.Localization, $"LocalizedTextArg.TryGetLocalizedText: Wrong type {type}");
				return false;
			}

			if (valueLoc is null) {
				Log.Error(LogGroups.Localization, "LocalizedTextArg.TryGetLocalizedText: No MsgLocalizedText value");
				return false;
			}

			// A null or empty key returns the shared emptyText rather than valueLoc, and still
			// reports success.
			if (string.IsNullOrEmpty(valueLoc.textKey)) {
				localizedTextResult = MsgLocalizedText.emptyText;
				return true;
			}
				
			localizedTextResult = valueLoc;
			return true;
		}
	}
}
