/*
 * Extension methods that merge an IEquipmentAttributes source into one lazy sequence of stat
 * entries followed by status-effect entries, and search such a sequence for the attribute an
 * EquipmentRoll refers to. The IEquipmentAttributes overload of FindRollAttribute builds that
 * sequence and passes it to the IEnumerable overload, so both share one matching rule.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public static class EquipmentAttributesExtensions
	{
	    //
	    // Returns stat and effect attributes
	    //

	    public static IEnumerable<IEquipmentAttribute> GetEquipmentAttributes(this IEquipmentAttributes attributes)
	    {
	        // A null source gives an empty sequence instead of throwing; being an iterator, this
	        // check runs only once enumeration starts.
	        if (attributes == null)
	        {
	            yield break;
	        }
	        foreach (StatEntryData statEntry in attributes.GetEquipmentAttributeStatEntries())
	        {
	            yield return statEntry;
	        }
	        foreach (StatusEffectEntryData effectEntry in attributes.GetEquipmentAttributeStatusEffectEntries())
	        {
	            yield return effectEntry;
	        }
	    }

	    public static IEquipmentAttribute FindRollAttribute(this IEquipmentAttributes attributes, EquipmentRoll roll)
	    {
	        if (attributes == null)
	        {
	            return null;
	        }
	        return FindRollAttribute(attributes.GetEquipmentAttributes(), roll);
	    }

	    public static IEquipmentAttribute FindRollAttribute(this IEnumerable<IEquipmentAttribute> attributeList, EquipmentRoll roll)
	    {
	        foreach (IEquipmentAttribute attribute in attributeList)
	        {
	            // A stat roll matches by stat GUID and a status-effect roll by effect id; the
	            // first match wins, and stats come before effects.
	            if (roll.IsStat() && attribute is StatEntryData statAttribute &&
	                roll.StatDataGuid == statAttribute.StatData.Guid)
	            {
	                return attribute;
	            }

	            if (roll.IsStatusEffect() && attribute is StatusEffectEntryData statusEffectAttribute &&
	                roll.StatusEffectDataId == statusEffectAttribute.StatusEffectDataId)
	            {
	                return attribute;
	            }
	        }
	        return null;
	    }
	}
}
