/*
 * Holds one player-record value whose kind is chosen by a data-type tag, with a separate
 * serialized field for each of the int, bool, byte and DateTime kinds. Each Set overload writes
 * the tag and its own field but leaves the other fields as they were, so callers must check
 * ActualDataType before reading, since the getters return the field asked for whatever the tag
 * says. Equality, ordering and IsDefaultValue look only at the field named by the tag, and values
 * with different tags never compare equal or ordered.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Being a struct, every copy carries its own tag and fields, so calling Set on a copy leaves
    /// the original unchanged.
    /// </summary>
    [Serializable]
    public struct PlayerRecordFlexVariable
    {
        [SerializeField]
        private PlayerRecordVariableDataType dataType;
        [SerializeField]
        private int intValue;
        [SerializeField]
        private bool boolValue;
        [SerializeField]
        private byte byteValue;
        [SerializeField]
        private DateTimeUtcWrapper dateTimeValue;
         
        public PlayerRecordVariableDataType ActualDataType => dataType;
        
        /// <summary>
        /// Changes only the tag and leaves every stored field untouched, so the value then read is
        /// whatever that field last held; a byte set earlier survives a switch to Integer and back
        /// to Byte.
        /// </summary>
        public void SpecifyDataType(PlayerRecordVariableDataType setDataType)
        {
            dataType = setDataType;
        }

        public void Set(int setIntValue)
        {
            dataType = PlayerRecordVariableDataType.Integer;
            intValue = setIntValue;
        }

        public void Set(bool setBoolValue)
        {
            dataType = PlayerRecordVariableDataType.Bool;
            boolValue = setBoolValue;
        }
        
        public void Set(byte setByteValue)
        {
            dataType = PlayerRecordVariableDataType.Byte;
            byteValue = setByteValue;
        }

        public void Set(DateTime setDateTimeValue)
        {
            dataType = PlayerRecordVariableDataType.DateTime;
            // Each call stores a newly created wrapper rather than updating the previous one.
            dateTimeValue = new DateTimeUtcWrapper(setDateTimeValue);
        }

        public int GetInt()
        {
            return intValue;
        }
        
        public bool GetBool()
        {
            return boolValue;
        }
        
        public byte GetByte()
        {
            return byteValue;
        }
        
        public DateTime GetDateTime()
        {
            // A null wrapper reads as default(DateTime), so under == and Equals a DateTime value
            // with no wrapper matches any DateTime value whose wrapper converts to
            // default(DateTime), though only the first counts as default in IsDefaultValue.
            return dateTimeValue == null ? default : dateTimeValue.ToDateTime();
        }

        /// <summary>
        /// Reports whether the active field holds its zero value: false, 0, or a null date wrapper.
        /// For example, Set(0) gives true and Set(5) gives false; tags outside the four cases
        /// always give false.
        /// </summary>
        public bool IsDefaultValue()
        {
            switch (dataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return !boolValue;
                case PlayerRecordVariableDataType.Integer:
                    return intValue == 0;
                case PlayerRecordVariableDataType.Byte:
                    return byteValue == 0;
                case PlayerRecordVariableDataType.DateTime:
                    return dateTimeValue == null;
            }
            return false;
        }

        /// <summary>
        /// Unequal tags give false before any field is read, so Set(1) and Set((byte)1) are not
        /// equal. A tag outside the four cases also gives false, so such a value is not equal even
        /// to itself.
        /// </summary>
        public static bool operator == (PlayerRecordFlexVariable left, PlayerRecordFlexVariable right) 
        {
            if (left.ActualDataType != right.ActualDataType)
            {
                return false;
            }

            switch (left.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return left.boolValue == right.boolValue;
                case PlayerRecordVariableDataType.Byte:
                    return left.byteValue == right.byteValue;
                case PlayerRecordVariableDataType.Integer:
                    return left.intValue == right.intValue;
                case PlayerRecordVariableDataType.DateTime:
                    return left.GetDateTime() == right.GetDateTime();
            }
            return false;
        }

        /// <summary>
        /// Mirrors == case by case, returning true wherever == returns false, including for
        /// mismatched tags and tags outside the four cases.
        /// </summary>
        public static bool operator != (PlayerRecordFlexVariable left, PlayerRecordFlexVariable right) 
        {
            if (left.ActualDataType != right.ActualDataType)
            {
                return true;
            }

            switch (left.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return left.boolValue != right.boolValue;
                case PlayerRecordVariableDataType.Byte:
                    return left.byteValue != right.byteValue;
                case PlayerRecordVariableDataType.Integer:
                    return left.intValue != right.intValue;
                case PlayerRecordVariableDataType.DateTime:
                    return left.GetDateTime() != right.GetDateTime();
            }
            return true;
        }

        /// <summary>
        /// Ordering exists only for Integer, Byte and DateTime; Bool, mismatched tags and tags
        /// outside the four cases give false, so neither a &gt; b nor a &lt; b holds for them.
        /// </summary>
        public static bool operator > (PlayerRecordFlexVariable left, PlayerRecordFlexVariable right) 
        {
            if (left.ActualDataType != right.ActualDataType)
            {
                return false;
            }

            switch (left.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return false;
                case PlayerRecordVariableDataType.Integer:
                    return left.intValue > right.intValue;
                case PlayerRecordVariableDataType.Byte:
                    return left.byteValue > right.byteValue;
                case PlayerRecordVariableDataType.DateTime:
                    return left.GetDateTime() > right.GetDateTime();
            }
            return false;
        }

        /// <summary>
        /// Same rules as &gt;, with the comparison reversed; for Integer, Set(2) &lt; Set(3) is
        /// true.
        /// </summary>
        public static bool operator < (PlayerRecordFlexVariable left, PlayerRecordFlexVariable right) 
        {
            if (left.ActualDataType != right.ActualDataType)
            {
                return false;
            }

            switch (left.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return false;
                case PlayerRecordVariableDataType.Integer:
                    return left.intValue < right.intValue;
                case PlayerRecordVariableDataType.Byte:
                    return left.byteValue < right.byteValue;
                case PlayerRecordVariableDataType.DateTime:
                    return left.GetDateTime() < right.GetDateTime();
            }
            return false;
        }

        /// <summary>
        /// Uses the same tag-then-active-field rule as ==, so a boxed value with the same tag and
        /// active field is equal even when its inactive fields differ.
        /// </summary>
        public override bool Equals(object obj) 
        {
            PlayerRecordFlexVariable that;

            if (obj != null && obj is PlayerRecordFlexVariable)
            {
                that = (PlayerRecordFlexVariable)obj;
            }
            else
            {
                return false;
            }

            if (this.ActualDataType != that.ActualDataType)
            {
                return false;
            }

            switch (this.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return this.boolValue == that.boolValue;
                case PlayerRecordVariableDataType.Byte:
                    return this.byteValue == that.byteValue;
                case PlayerRecordVariableDataType.Integer:
                    return this.intValue == that.intValue;
                case PlayerRecordVariableDataType.DateTime:
                    return this.GetDateTime() == that.GetDateTime();
            }
            return false;
        }

        public override int GetHashCode() 
        {
            return base.GetHashCode();
        }
    }
}
