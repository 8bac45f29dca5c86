/*
 * A field attribute that names another field and records how to compare it: as a boolean, or
 * against an expected integer.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class DisplayIfTrueAttribute : PropertyAttribute // Ref: https://www.gamedeveloper.com/programming/custom-player-properties-in-the-unity-inspector
    {
        /// <summary>
        /// The constructors choose only Boolean or Integer. NONE is never set here.
        /// </summary>
        public enum EqualityType {
            NONE,
            Boolean,    
            Integer
        }

        public readonly EqualityType equalityType;
        /// <summary>
        /// Both constructors overwrite this default, so it stays empty only if some other code path
        /// creates the attribute.
        /// </summary>
        public readonly string fieldName = string.Empty;
        /// <summary>
        /// In Boolean mode this keeps int.MinValue and has no meaning.
        /// </summary>
        public readonly int expectedValue = int.MinValue;

        public DisplayIfTrueAttribute(string setFieldName)
        {
            equalityType = EqualityType.Boolean;
            fieldName = setFieldName;
        }
        
        /// <summary>
        /// For example, ("mode", 3) stores Integer mode, the field name "mode" and the value 3.
        /// </summary>
        public DisplayIfTrueAttribute(string setFieldName, int setExpectedValue)
        {
            equalityType = EqualityType.Integer;
            fieldName = setFieldName;
            expectedValue = setExpectedValue;
        }
    }
}
