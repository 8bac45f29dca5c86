/*
 * Holds one player-record value as a tagged union: a type tag plus one field per supported kind
 * (int, bool, byte and a UTC-wrapped DateTime). The Set overloads write a value and switch the tag
 * in one step, while the getters read their own field whatever the tag says, so callers should
 * check ActualDataType first. The equality and ordering operators first require matching tags and
 * then compare only the field the tag selects, so values of different kinds are never equal or
 * ordered. All state sits in private serialized fields, which lets Unity serialize the struct.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public struct PlayerRecordFlexVariable
    {
        public PlayerRecordVariableDataType ActualDataType => dataType;

        /// <summary>
        /// Changes only the tag and leaves every stored field as it is. For example, after Set(5)
        /// followed by SpecifyDataType(Bool), the value compares by boolValue, which is still
        /// false.
        /// </summary>
        public void SpecifyDataType(PlayerRecordVariableDataType setDataType)
        {
            dataType = setDataType;
        }

        /// <summary>
        /// Each Set overload leaves the other kinds' fields untouched, so stale values from earlier
        /// calls stay in the struct. They are ignored because every comparison reads only the field
        /// the tag selects.
        /// </summary>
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

        /// <summary>
        /// The value is wrapped in a new wrapper on every call, so dateTimeValue is non-null from
        /// then on.
        /// </summary>
        public void Set(DateTime setDateTimeValue)
        {
            dataType = PlayerRecordVariableDataType.DateTime;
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

        /// <summary>
        /// Returns default(DateTime) when no wrapper is stored, so an unset value and a stored
        /// default date read back the same here.
        /// </summary>
        public DateTime GetDateTime()
        {
            return dateTimeValue?.ToDateTime() ?? default;
        }

        /// <summary>
        /// A DateTime value counts as default only when no wrapper is stored.
        /// Set(default(DateTime)) creates a wrapper, so IsDefaultValue returns false even though
        /// GetDateTime returns default. Any tag not listed is never default.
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
                default:
                    return false;
            }
        }

        /// <summary>
        /// Values with different tags are never equal. For example, Set(5) against Set((byte)5)
        /// gives false because the tags are Integer and Byte. An unlisted tag is unequal even to
        /// itself.
        /// </summary>
        public static bool operator ==(PlayerRecordFlexVariable left, PlayerRecordFlexVariable right)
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
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors == case by case. Different or unlisted tags give true.
        /// </summary>
        public static bool operator !=(PlayerRecordFlexVariable left, PlayerRecordFlexVariable right)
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
                default:
                    return true;
            }
        }

        /// <summary>
        /// Bool values have no order, so both &gt; and &lt; return false for them, even when the
        /// flags differ. Mismatched tags also give false both ways.
        /// </summary>
        public static bool operator >(PlayerRecordFlexVariable left, PlayerRecordFlexVariable right)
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
                default:
                    return false;
            }
        }

        public static bool operator <(PlayerRecordFlexVariable left, PlayerRecordFlexVariable right)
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
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives the same results as ==: the object must be a boxed PlayerRecordFlexVariable, its
        /// tag must match, and then only the tagged field is compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            PlayerRecordFlexVariable other;
            if (obj != null && obj is PlayerRecordFlexVariable)
            {
                other = (PlayerRecordFlexVariable)obj;
            }
            else
            {
                return false;
            }

            if (this.ActualDataType != other.ActualDataType)
            {
                return false;
            }

            switch (this.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    return boolValue == other.boolValue;
                case PlayerRecordVariableDataType.Byte:
                    return byteValue == other.byteValue;
                case PlayerRecordVariableDataType.Integer:
                    return intValue == other.intValue;
                case PlayerRecordVariableDataType.DateTime:
                    return GetDateTime() == other.GetDateTime();
                default:
                    return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [SerializeField]
        private PlayerRecordVariableDataType dataType;

        [SerializeField]
        private int intValue;

        [SerializeField]
        private bool boolValue;

        [SerializeField]
        private byte byteValue;

        /// <summary>
        /// Stays null until Set(DateTime) is called, and IsDefaultValue relies on that.
        /// </summary>
        [SerializeField]
        private DateTimeUtcWrapper dateTimeValue;
    }
}
