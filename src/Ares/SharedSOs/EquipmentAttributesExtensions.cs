/*
 * Flattens an equipment attribute holder into one sequence and finds the attribute that a roll
 * refers to. GetEquipmentAttributes lazily yields every stat entry first and then every
 * status-effect entry, and it yields nothing for a null holder. The holder overload of
 * FindRollAttribute wraps that sequence and returns null for a null holder. The list overload does
 * the matching: it compares the stat GUID or the status-effect id against the roll.
 */
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    public static class EquipmentAttributesExtensions
    {
        public static IEnumerable<IEquipmentAttribute> GetEquipmentAttributes(this IEquipmentAttributes attributes)
        {
            if(attributes == null)
            {
                yield break;
            }

            foreach(var statEntry in attributes.GetEquipmentAttributeStatEntries())
            {
                yield return statEntry;
            }

            foreach (var statusEntry in attributes.GetEquipmentAttributeStatusEffectEntries())
            {
                yield return statusEntry;
            }
        }

        public static IEquipmentAttribute FindRollAttribute(this IEquipmentAttributes attributes, EquipmentRoll roll)
        {
            if (attributes == null )
            {
                return null;
            }

            return attributes.GetEquipmentAttributes().FindRollAttribute(roll);
        }

        /// <summary>
        /// Attributes are checked in sequence order and the first match is returned, so through the
        /// holder overload a matching stat entry is found before any status-effect entry. A null
        /// list throws on enumeration instead of returning null.
        /// </summary>
        public static IEquipmentAttribute FindRollAttribute(this IEnumerable<IEquipmentAttribute> attributeList, EquipmentRoll roll)
        {
            foreach(var attribute in attributeList)
            {
                if(roll.IsStat())
                {
                    if(attribute is StatEntryData statData && roll.StatDataGuid == statData.StatData.Guid)
                    {
                        return attribute;
                    }
                }
                
                if(roll.IsStatusEffect())
                {
                    if (attribute is StatusEffectEntryData statusEffect && roll.StatusEffectDataId == statusEffect.StatusEffectDataId)
                    {
                        return attribute;
                    }
                }
            }

            return null;
        }
    }
}
