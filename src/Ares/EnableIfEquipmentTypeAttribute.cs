/*
 * A field attribute that stores a target field name and the equipment types listed for it.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class EnableIfEquipmentTypeAttribute : PropertyAttribute {  // Ref: https://answers.unity.com/questions/936818/how-to-conditionally-show-or-hide-a-property-in-th.html
        public string Target;        
        /// <summary>
        /// When no types are passed after the name, the params array is empty, not null.
        /// </summary>
        public EquipmentType[] EquipmentTypeEnabledList;

        public EnableIfEquipmentTypeAttribute(string targetName, params EquipmentType[] typeEnabledList)
        {
            Target = targetName;
            EquipmentTypeEnabledList = typeEnabledList;
        }
    }
}
