/*
 * Identifies a client asset owner by a single screen name, with ScreenName.None meaning no owner.
 * Equality, hashing and the text form depend only on that name, so two ids for the same screen are
 * interchangeable as keys.
 */
using System;

namespace LansaLix
{
    public struct ScreenAssetOwnerId : IClientAssetOwnerId, IEquatable<ScreenAssetOwnerId>
    {
        public readonly ScreenName screenName;
        
        /// <summary>
        /// Uses ScreenName.None, the one value IsValid rejects.
        /// </summary>
        public static readonly ScreenAssetOwnerId Invalid = new ScreenAssetOwnerId(ScreenName.None);

        public ScreenAssetOwnerId(ScreenName setScreenName)
        {
            screenName = setScreenName;
        }
        
        /// <summary>
        /// Any name other than ScreenName.None counts as a valid owner.
        /// </summary>
        public bool IsValid => screenName != ScreenName.None;

        public override bool Equals(object obj)
        {
            if (obj is ScreenAssetOwnerId other)
            {
                return Equals(other);
            }
            return false;
        }
        public bool Equals(ScreenAssetOwnerId other)
        {
            return screenName == other.screenName;
        }
        public override int GetHashCode()
        {
            // Hashes only the screen name, matching Equals, so equal ids always produce the same
            // hash code.
            return HashCode.Combine(screenName);
        }
        public static bool operator ==(ScreenAssetOwnerId left, ScreenAssetOwnerId right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(ScreenAssetOwnerId left, ScreenAssetOwnerId right)
        {
            return !(left == right);
        }
        public override string ToString()
        {
            return $"{nameof(ScreenAssetOwnerId)}-{screenName}";
        }
    }
}
