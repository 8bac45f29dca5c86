/*
 * Builds a multi-line tooltip text from an item's stat entries, status-effect entries and optional
 * granted ability. Each stat guid and status id is resolved through the AssetLibrary, and entries
 * that fail to resolve are silently dropped. Each resolved entry becomes an Attribute carrying its
 * display line, and the list is sorted so that status lines come before stat lines. The lines are
 * then joined with newlines, the ability line is appended, and the result is trimmed. The
 * StringBuilder and List come from GenericPools and are released when their using blocks end, so
 * neither may escape this method.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using System.Text;

namespace LansaLix
{
    public static class EquipmentStatDisplayHelper
    {
        /// <summary>
        /// Only one of statDataGuid or statusId is filled in. The sort uses whether statDataGuid is
        /// blank to tell stat lines from status lines.
        /// </summary>
        public sealed class Attribute
        {
            public string statDataGuid = string.Empty;
            public string statusId = string.Empty;
            public string line = string.Empty;
        }
        public static string BuildEquipmentStatDescription(IEnumerable<StatEntryState.IReadonly> statEntryList, IEnumerable<StatusEffectEntryState.IReadonly> statusEffectEntryList, AbilityData abilityData, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetStringBuilder(out StringBuilder stringBuilder))
            {
                using (GenericPools.GetList<Attribute>(out List<Attribute> attributeList))
                {
                    // Stats
                    foreach (StatEntryState.IReadonly statEntry in statEntryList)
                    {
                        string statDataGuid = statEntry.StatDataGuid;
                        if (assetLibrary.TryGetData(statDataGuid, out StatData statData, true))
                        {
                            // Produces a line such as "* 5 <NameKey>" for a stat value of 5. The
                            // name key is inserted unresolved.
                            int statValue = statEntry.StatValue;
                            attributeList.Add(new Attribute
                            {
                                statDataGuid = statDataGuid,
                                line = string.Format("* {0} {1}", statValue, statData.NameKey)
                            });
                        }
                    }
                    // Status Effects
                    foreach (StatusEffectEntryState.IReadonly statusEffectEntry in statusEffectEntryList)
                    {
                        string statusId = statusEffectEntry.StatusId;
                        if (assetLibrary.TryGetData(statusId, out StatusEffectData statusEffectData, true))
                        {
                            // The pooled builder is borrowed as scratch space for the status line
                            // before it is used for the final text.
                            stringBuilder.Append("* " + statusEffectData.NameKey);
                            if (statusEffectData.IsStackable)
                            {
                                // Only stackable effects show a count, for example "* <NameKey> 3"
                                // for three stacks.
                                stringBuilder.Append(string.Format(" {0}", statusEffectEntry.StackCount));
                            }
                            attributeList.Add(new Attribute
                            {
                                statusId = statusId,
                                line = stringBuilder.ToString()
                            });
                            // Must be cleared here because the same builder assembles the final
                            // output below. Any leftover text would prefix the result.
                            stringBuilder.Clear();
                        }
                    }

                    // Status attributes score 0 and stat attributes score 1, so status lines sort
                    // first and are ordered by statusId among themselves. All stat attributes have
                    // an empty statusId and compare equal, and List.Sort is not stable, so their
                    // relative order is not guaranteed.
                    attributeList.Sort((Attribute a, Attribute b)=>
                    {                            
                        int aHasStat = string.IsNullOrWhiteSpace(a.statDataGuid) ? 0 : 1;
                        int bHasStat = string.IsNullOrWhiteSpace(b.statDataGuid) ? 0 : 1;
                        if (aHasStat == bHasStat)
                        {
                            return a.statusId.CompareTo(b.statusId);
                        }
                        return aHasStat.CompareTo(bHasStat);
                    });

                    foreach (Attribute attribute in attributeList)
                    {
                        stringBuilder.Append(attribute.line);
                        stringBuilder.Append(Environment.NewLine);
                    }

                    // The ability line is added after the last newline and has none of its own.
                    // With empty lists and no ability, the result is an empty string.
                    if (abilityData != null)
                    {
                        stringBuilder.Append("Grants <b>" + abilityData.NameKey + "</b>");
                    }
                    return stringBuilder.ToString().Trim(); // trim removes the extra newlines appended above
                }
            }                                            
        }
    }
}
