/*
 * Extension helpers that point Unity Localization strings and LocalizeStringEvent components at a
 * string table and entry, and fill in their smart-format variables. Entry keys are built by
 * prefixing enum values or codes (Dialog_, Dialog_Option_, Region_) and placed in fixed table
 * names. Server MsgLocalizedText messages are mapped recursively onto a LocalizedString with typed
 * variables. The LocalizedString variable setters update an existing variable of the same type in
 * place or add a new one, and the LocalizeStringEvent wrappers clear the empty-text override
 * before delegating. The file also maps matchmaking pools to entry keys, picks a locale-specific
 * font and formats dates in the selected locale's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using static LansaLix.LocalizationSystem.State;

namespace LansaLix
{
   public static class LocalizationHelper
   {
      /// <summary>
      /// These table names back the prefixed-key helpers below, so each generated key resolves only
      /// if the named table has a matching entry.
      /// </summary>
      public const string DialogStaticStringTable = "DialogStaticStringTable";
      public const string RegionDisplayNameStaticStringTable = "RegionDisplayNameStaticStringTable";
      public const string UIStaticStringTable = "UIStaticStringTable";
      public const string MessageStringTable = "MessageStringTable";
      public static void SetLocalization(this LocalizedString locString, DialogType dialogType)
      {
         // NONE has no entry, so the reference is left unchanged and only a warning is logged.
         if (dialogType == DialogType.NONE)
         {
            Log.Warning(LogGroups.UI, "Cannot set localization for DialogType.NONE");
            return;
         }

         // Example: a DialogType member named X gives entry Dialog_X in DialogStaticStringTable.
         string tableEntryReference = $"Dialog_{dialogType}";
         locString.TableReference = DialogStaticStringTable;
         locString.TableEntryReference = tableEntryReference;
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, DialogType dialogType)
      {
         // The override is cleared without a refresh, and this overload never calls RefreshString
         // itself after retargeting the reference.
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetLocalization(dialogType);
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, DialogOptionType dialogOptionType)
      {
         if (dialogOptionType == DialogOptionType.NONE)
         {
            Log.Warning(LogGroups.UI, "Cannot set localization for DialogOptionType.NONE");
            return;
         }

         string table = DialogStaticStringTable;
         // Example: an option member named X gives entry Dialog_Option_X.
         string entry = $"Dialog_Option_{dialogOptionType}";
         locStringEvent.SetTable(table);
         locStringEvent.SetEntry(entry);
      }

      public static void SetRegionLocalization(this LocalizeStringEvent locStringEvent, string regionCode)
      {
         // Null or empty codes fall back to the entry Region_Unknown, so the table needs that key.
         if (string.IsNullOrEmpty(regionCode))
         {
            regionCode = "Unknown";
         }

         string table = RegionDisplayNameStaticStringTable;
         string entry = $"Region_{regionCode}";
         locStringEvent.SetTable(table);
         locStringEvent.SetEntry(entry);
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, string entryKey, Type baseDataType, bool refresh = true)
      {
         // The table name is derived from the data type, while the entry key is used exactly as
         // given.
         string stringTableName = LocalizationSystemHelper.GetStringTableName(baseDataType);
         locStringEvent.SetTable(stringTableName);
         locStringEvent.SetEntry(entryKey);

         if (refresh)
         {
            locStringEvent.RefreshString();
         }
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, string entryKey, IReadonly localizationRo, bool refresh = true)
      {
         // The table is found from the key through the read-only localization state. That state is
         // then attached as a smart-format argument without its own refresh, so the string
         // refreshes at most once, below.
         string key = localizationRo.FindTable(entryKey);
         locStringEvent.SetTable(key);
         locStringEvent.SetEntry(entryKey);
         locStringEvent.AddArgument(localizationRo, refresh: false);

         if (refresh)
         {
            locStringEvent.RefreshString();
         }
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, TableEntryReference entryKey, TableReference tableReference, bool refresh = true)
      {
         locStringEvent.SetTable(tableReference);
         locStringEvent.SetEntry(entryKey);

         if (refresh)
         {
            locStringEvent.RefreshString();
         }
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, LocalizedString locString, bool refresh = true)
      {
         // Only the table and entry references are copied; variables and arguments held by the
         // source LocalizedString are not carried over.
         locStringEvent.SetLocalization(locString.TableEntryReference, locString.TableReference, refresh);
      }

      public static void SetLocalization(this LocalizeStringEvent locStringEvent, MsgLocalizedText localizedText, IReadonly localizationRo, bool refresh = true)
      {
         locStringEvent.StringReference.SetLocalization(localizedText, localizationRo, refresh);
      }

      public static void SetLocalization(this LocalizedString locString, MsgLocalizedText localizedText, IReadonly localizationRo, bool refresh = true)
      {
         // The table is found from the text key, and the read-only state is added as an argument
         // only if it is not already in the list.
         locString.TableReference = localizationRo.FindTable(localizedText.textKey);
         locString.TableEntryReference = localizedText.textKey;
         locString.AddArgument(localizationRo);

         // With a null argument list, only the table, key and state argument are set.
         if (localizedText.textArgs != null)
         {
            foreach (MsgLocalizedTextArg textArg in localizedText.textArgs)
            {
               // The raw type field is cast to the enum; a value matching none of the four cases
               // sets no variable.
               var argType = (MsgLocalizedTextArg.ArgType)textArg.type;
               switch (argType)
               {
                  case MsgLocalizedTextArg.ArgType.Bool:
                     locString.SetBoolVariable(textArg.name, textArg.GetBool(false));
                     break;
                  case MsgLocalizedTextArg.ArgType.Int:
                     locString.SetIntVariable(textArg.name, textArg.GetInt(0));
                     break;
                  case MsgLocalizedTextArg.ArgType.String:
                     locString.SetStringVariable(textArg.name, textArg.value);
                     break;
                  case MsgLocalizedTextArg.ArgType.LocText:
                  {
                     // Nested text is built recursively into a new LocalizedString without
                     // refreshing it, then stored under the argument name. If the nested message
                     // can't be read, nothing is stored, so any earlier variable under that name
                     // stays.
                     if (textArg.TryGetLocalizedText(out var msgOut))
                     {
                        LocalizedString text = new LocalizedString();
                        text.SetLocalization(msgOut, localizationRo, refresh: false);
                        locString.SetLocalizedStringVariable(textArg.name, text);
                     }

                     break;
                  }
               }
            }
         }

         // A single refresh after every variable is set; the recursive call above passes false so
         // nested strings are not refreshed on their own.
         if (refresh)
         {
            locString.RefreshString();
         }
      }

      /// <summary>
      /// A BoolVariable already under the key is kept and only its value changed; otherwise a new
      /// one is added. The Int, Long and String setters below follow the same pattern.
      /// </summary>
      public static void SetBoolVariable(this LocalizedString locString, string key, bool value)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is BoolVariable boolVariable)
         {
            boolVariable.Value = value;
         }
         else
         {
            locString.Add(key, new BoolVariable { Value = value });
         }
      }

      public static void SetIntVariable(this LocalizedString locString, string key, int value)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is IntVariable intVariable)
         {
            intVariable.Value = value;
         }
         else
         {
            locString.Add(key, new IntVariable { Value = value });
         }
      }

      public static void SetLongVariable(this LocalizedString locString, string key, long value)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is LongVariable longVariable)
         {
            longVariable.Value = value;
         }
         else
         {
            locString.Add(key, new LongVariable { Value = value });
         }
      }

      /// <summary>
      /// Unlike the other typed setters in this file, this one refreshes the string itself after
      /// setting the value.
      /// </summary>
      public static void SetFloatVariable(this LocalizedString locString, string key, float value)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is FloatVariable floatVariable)
         {
            floatVariable.Value = value;
         }
         else
         {
            locString.Add(key, new FloatVariable { Value = value });
         }
         locString.RefreshString();
      }

      public static void SetStringVariable(this LocalizedString locString, string key, string value)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is StringVariable stringVariable)
         {
            stringVariable.Value = value;
         }
         else
         {
            locString.Add(key, new StringVariable { Value = value });
         }
      }

      /// <summary>
      /// Assigns through the indexer, so whatever is stored under the key is replaced by this
      /// LocalizedString rather than edited.
      /// </summary>
      public static void SetLocalizedStringVariable(this LocalizedString locString, string key, LocalizedString value)
      {
         locString[key] = value;
      }

      /// <summary>
      /// An existing nested LocalizedString under the key is retargeted in place and keeps its own
      /// variables; otherwise a new one is built from the two references.
      /// </summary>
      public static void SetLocalizedStringVariable(this LocalizedString locString, string key, TableEntryReference entryKey, TableReference tableReference)
      {
         if (locString.TryGetValue(key, out var foundVar) && foundVar is LocalizedString childLocalizedString)
         {
            childLocalizedString.TableReference = tableReference;
            childLocalizedString.TableEntryReference = entryKey;
         }
         else
         {
            locString.Add(key, new LocalizedString(tableReference, entryKey));
         }
      }

      public static void AddArgument(this LocalizedString locString, object arg)
      {
         // Null is never added, and an argument the list already contains (by Contains equality)
         // is not added twice; the list is created with capacity one on first use.
         if (locString.Arguments == null || !locString.Arguments.Contains(arg))
         {
            if (arg != null)
            {
               if (locString.Arguments == null)
               {
                  locString.Arguments = new List<object>(1);
               }

               locString.Arguments.Add(arg);
            }
         }
      }

      public static void SetIntVariable(this LocalizeStringEvent locStringEvent, string key, int value)
      {
         // Each event wrapper clears the override without refreshing, sets the variable on the
         // string reference, and then refreshes the event once.
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetIntVariable(key, value);
         locStringEvent.RefreshString();
      }

      public static void SetBoolVariable(this LocalizeStringEvent locStringEvent, string key, bool value)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetBoolVariable(key, value);
         locStringEvent.RefreshString();
      }

      public static void SetLongVariable(this LocalizeStringEvent locStringEvent, string key, long value)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetLongVariable(key, value);
         locStringEvent.RefreshString();
      }

      public static void SetFloatVariable(this LocalizeStringEvent locStringEvent, string key, float value)
      {
         // No RefreshString here on the event; the LocalizedString float setter it calls refreshes
         // the string reference itself.
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetFloatVariable(key, value);
      }

      public static void SetStringVariable(this LocalizeStringEvent locStringEvent, string key, string value)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetStringVariable(key, value);
         locStringEvent.RefreshString();
      }

      public static void SetLocalizedStringVariable(this LocalizeStringEvent locStringEvent, string key, LocalizedString value)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetLocalizedStringVariable(key, value);
         locStringEvent.RefreshString();
      }

      public static void SetLocalizedStringVariable(this LocalizeStringEvent locStringEvent, string key, TableEntryReference entryKey, TableReference tableReference)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.SetLocalizedStringVariable(key, entryKey, tableReference);
         locStringEvent.RefreshString();
      }

      public static void SetInnerLongVariable(this LocalizeStringEvent locStringEvent, string locStringKey, string key, long value)
      {
         // Changes only an existing LongVariable inside the LocalizedString stored at
         // locStringKey. If any link in that chain is missing or of another type, no value
         // changes, but the override is still cleared and the event still refreshed.
         if (locStringEvent.StringReference.TryGetValue(locStringKey, out var foundLocalizedString) && foundLocalizedString is LocalizedString childLocalizedString && childLocalizedString.TryGetValue(key, out var foundVar) && foundVar is LongVariable longVariable)
         {
            longVariable.Value = value;
         }

         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.RefreshString();
      }

      public static void AddArgument(this LocalizeStringEvent locStringEvent, object arg, bool refresh = true)
      {
         locStringEvent.ClearEmptyTextOverride(refreshString: false);
         locStringEvent.StringReference.AddArgument(arg);

         if (refresh)
         {
            locStringEvent.RefreshString();
         }
      }

      /// <summary>
      /// Outer entry is UI_OfflineMode when offline, else UI_RegionRttDisplay, with nested region
      /// and ping strings stored as variables. Both nested strings are updated even in offline
      /// mode.
      /// </summary>
      public static void SetRegionRttLocalization(this LocalizedString locString, bool isOffline, string regionCode, int rtt)
      {
         locString.TableReference = UIStaticStringTable;
         locString.TableEntryReference = (isOffline ? "UI_OfflineMode" : "UI_RegionRttDisplay");
         // Nested strings are created on first use and reused afterwards; if the key holds
         // something other than a LocalizedString, the type check below skips it.
         if (!locString.TryGetValue("region", out var foundRegion))
         {
            foundRegion = new LocalizedString();
            locString.Add("region", foundRegion);
         }
         if (foundRegion is LocalizedString regionString)
         {
            if (string.IsNullOrEmpty(regionCode))
            {
               regionCode = "Unknown";
            }
            regionString.TableReference = RegionDisplayNameStaticStringTable;
            regionString.TableEntryReference = "Region_" + regionCode;
         }
         if (!locString.TryGetValue("ping", out var foundPing))
         {
            foundPing = new LocalizedString();
            locString.Add("ping", foundPing);
         }
         if (foundPing is LocalizedString pingString)
         {
            // An rtt of -1 selects UI_RttUnknown, and -1 is still written to pingMs. Example: rtt
            // 45 gives UI_RttPing with pingMs set to 45.
            bool isRttUnknown = rtt == -1;
            pingString.TableReference = UIStaticStringTable;
            pingString.TableEntryReference = (isRttUnknown ? "UI_RttUnknown" : "UI_RttPing");
            if (pingString.TryGetValue("pingMs", out var foundVar) && foundVar is IntVariable intVariable)
            {
               intVariable.Value = rtt;
            }
            else
            {
               pingString.Add("pingMs", new IntVariable { Value = rtt });
            }
         }
         locString.RefreshString();
      }

      public static void SetRegionRttLocalization(this LocalizeStringEvent locStringEvent, bool isOffline, string regionCode, int rtt)
      {
         // The LocalizedString overload already refreshes the string reference; the event is then
         // refreshed as well.
         locStringEvent.StringReference.SetRegionRttLocalization(isOffline, regionCode, rtt);
         locStringEvent.RefreshString();
      }

      public static string ToRunTypeLocTableEntryKey(this PartySystem.State.MatchmakingPool pool)
      {
         // Any pool not listed falls back to the quick-run key.
         return pool switch
         {
            PartySystem.State.MatchmakingPool.Quick => "UI_PartyInviteScreen_QuickRun",
            PartySystem.State.MatchmakingPool.Deep => "UI_PartyInviteScreen_DeepDive",
            PartySystem.State.MatchmakingPool.Daily => "UI_PartyInviteScreen_DailyChallenge",
            _ => "UI_PartyInviteScreen_QuickRun",
         };
      }

      public static TMP_FontAsset GetLocalizedFont(TMP_FontAsset englishFont)
      {
         // Looks up, in the settings' font mapping, the font registered for the English font under
         // the selected locale's code.
         return LocalizationSettings.Instance.m_FontMapping.GetFont(englishFont, LocalizationSettings.SelectedLocale.Identifier.Code);
      }

      public static string Localize(this DateTime dateTime, string format = null)
      {
         // The selected locale's culture is used, falling back to the current culture when the
         // locale has none. A null format gives that culture's default date and time format.
         var cultureInfo = LocalizationSettings.SelectedLocale.Identifier.CultureInfo ?? CultureInfo.CurrentCulture;
         return format == null ? dateTime.ToString(cultureInfo) : dateTime.ToString(format, cultureInfo);
      }
   }
}
