/*
 * Maps message enums to localization metadata. GetKey builds a string key from a MsgLocKey member
 * name. For MsgLocArg, one static table holds each argument's name, value type and a description
 * for translators. GetArgName and GetArgType read that table through GetInfo, which logs an error
 * and returns an empty name with ArgType.None when an argument has no entry.
 * TryGetDescriptionForTranslators searches the same table the other way, matching argument names
 * without regard to case.
 */
using LansaLix.Ares.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    public static class MsgLocKeyExtensions
    {
        /// <summary>
        /// This prefix goes before every MsgLocKey name, so changing it changes every generated key
        /// at once.
        /// </summary>
        public const string KeyPrefix = "Msg_";

        /// <summary>
        /// Uses the member name rather than the integer, so MsgLocKey.PlayerNotFound gives
        /// "Msg_PlayerNotFound"; a value with no named member would make ToString return digits,
        /// giving a key such as "Msg_97".
        /// </summary>
        public static string GetKey(this MsgLocKey msgLocKey)
            => KeyPrefix + msgLocKey.ToString();
    }

    public static class MsgLocArgExtensions
    {
        public static string GetArgName(this MsgLocArg arg)
            => GetInfo(arg).argName;

        public static MsgLocalizedTextArg.ArgType GetArgType(this MsgLocArg arg)
            => GetInfo(arg).argType;

        /// <summary>
        /// A missing entry does not throw: after the error log the caller gets ("", None, "???"),
        /// so GetArgName returns an empty string for an unlisted argument.
        /// </summary>
        private static (string argName, MsgLocalizedTextArg.ArgType argType, string description) GetInfo(MsgLocArg arg)
        {
            if (infoDict.TryGetValue(arg, out var ret))
            {
                return ret;
            }
            else
            {
                Log.Error(LogGroups.Localization, string.Format("MsgLocArg {0} doesn't have info", arg));
                return ("", MsgLocalizedTextArg.ArgType.None, "???");
            }
        }

        /// <summary>
        /// Scans every value in order, so the cost grows with the table, and matching ignores case,
        /// so "PLAYERNAME" finds the playerName entry. Returns false when no name matches, or when
        /// the matching entry has an empty description, as the Bool flags such as hasAmount do.
        /// </summary>
        public static bool TryGetDescriptionForTranslators(string argName, out string desc)
        {
            desc = null;

            // @NOTE: Hack...  Might as well be a big ass if/else chain...
            // Did not want to create a helper structure for arbitrary keys.  And did not want to change storage of things we already used
            foreach (var tup in infoDict.Values)
            {
                // A null argName matches nothing, because string.Equals returns false for a null
                // argument, so the method then returns false.
                if (tup.argName.Equals(argName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(tup.description))
                    {
                        // Empty should use the default args, pretend it's not here
                        break;
                    }

                    desc = tup.description;
                    break;
                }
            }

            return desc != null;
        }

        /// <summary>
        /// Keyed by the enum, so each MsgLocArg has at most one entry; with the indexer-style
        /// initializer, a repeated key would overwrite the earlier entry instead of throwing. Text
        /// and Msg share the same description, which is fine because lookups go by name.
        /// </summary>
        private static readonly Dictionary<MsgLocArg, (string argName, MsgLocalizedTextArg.ArgType argType, string description)> infoDict
        = new Dictionary<MsgLocArg, (string, MsgLocalizedTextArg.ArgType, string)>() {
            [MsgLocArg.Text] = ("text", MsgLocalizedTextArg.ArgType.String, "An arbitrary string"),
            [MsgLocArg.Msg] = ("msg", MsgLocalizedTextArg.ArgType.String, "An arbitrary string"),
            [MsgLocArg.Mins] = ("mins", MsgLocalizedTextArg.ArgType.Int, "A number of minutes"),
            [MsgLocArg.PlayerName] = ("playerName", MsgLocalizedTextArg.ArgType.String, "A name the player made up"),
            [MsgLocArg.OtherPlayerName] = ("otherPlayerName", MsgLocalizedTextArg.ArgType.String, "A name the player made up"),
            [MsgLocArg.Level] = ("level", MsgLocalizedTextArg.ArgType.Int, "A number"),
            [MsgLocArg.TierName] = ("tierName", MsgLocalizedTextArg.ArgType.String, "A tier name, for example: Challenge Tier 3"),
            [MsgLocArg.PartyName] = ("partyName", MsgLocalizedTextArg.ArgType.String, "A name the player made up"),
            [MsgLocArg.UnitName] = ("unitName", MsgLocalizedTextArg.ArgType.String, "A player name or an enemy name"),
            [MsgLocArg.OtherUnitName] = ("otherUnitName", MsgLocalizedTextArg.ArgType.String, "A player name or an enemy name"),
            [MsgLocArg.HasAmount] = ("hasAmount", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.Amount] = ("amount", MsgLocalizedTextArg.ArgType.Int, "A number"),
            [MsgLocArg.Amount2] = ("amount2", MsgLocalizedTextArg.ArgType.Int, "A number"),
            [MsgLocArg.Amount3] = ("amount3", MsgLocalizedTextArg.ArgType.Int, "A number"),
            [MsgLocArg.HasDamageType] = ("hasDamageType", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.DamageType] = ("damageType", MsgLocalizedTextArg.ArgType.String, "The name of a damage type.  For example: Physical"),
            [MsgLocArg.HasAbility] = ("hasAbility", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.AbilityName] = ("abilityName", MsgLocalizedTextArg.ArgType.String, "The name of an ability.  For example: Celestial Razor"),
            [MsgLocArg.OtherAbilityName] = ("otherAbilityName", MsgLocalizedTextArg.ArgType.String, "The name of an ability.  For example: Celestial Razor"),
            [MsgLocArg.IsCritical] = ("isCritical", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.StatusEffectName] = ("statusEffectName", MsgLocalizedTextArg.ArgType.String, "The name of a status effect.  For example: Precise Blink"),
            [MsgLocArg.PickupName] = ("pickupName", MsgLocalizedTextArg.ArgType.String, "The name of a pickup.  For example: Power Orb"),
            [MsgLocArg.TotemName] = ("totemName", MsgLocalizedTextArg.ArgType.String, "The name of a totem.  For example: Aura Surge"),
            [MsgLocArg.EquipmentName] = ("equipmentName", MsgLocalizedTextArg.ArgType.String, "The name of an equipment.  For example: Potion of Wisps"),
            [MsgLocArg.MutatorName] = ("mutatorName", MsgLocalizedTextArg.ArgType.String, "The name of a mutator.  For example: Radical Rewrite"),
            [MsgLocArg.AbilityUpgradeName] = ("abilityUpgradeName", MsgLocalizedTextArg.ArgType.String, "The name of an ability upgrade.  For example: Precise Blink"),
            [MsgLocArg.IsSuccess] = ("isSuccess", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.IsTrue] = ("isTrue", MsgLocalizedTextArg.ArgType.Bool, ""),
            [MsgLocArg.DifficultyName] = ("difficultyName", MsgLocalizedTextArg.ArgType.String, "The name of a difficulty level.  For example: Challenge Tier 5"),
            [MsgLocArg.Score] = ("score", MsgLocalizedTextArg.ArgType.Int, "A number"),
            [MsgLocArg.Items] = ("items", MsgLocalizedTextArg.ArgType.Int, "An list of arbitrary strings"),
        };
    }
}
