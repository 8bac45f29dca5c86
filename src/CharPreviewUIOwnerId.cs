/*
 * Identifies a character preview UI as an asset owner by an optional screen location; ids with
 * equal locations are equal, and the default, with no location, is invalid.
 */
using System;

namespace LansaLix
{
    public struct CharPreviewUIOwnerId : IClientAssetOwnerId, IEquatable<CharPreviewUIOwnerId>
    {
        public readonly CharacterPreviewUI.ScreenLoc? screenLoc;
        /// <summary>
        /// Its null screenLoc makes IsValid false, and it equals every default-constructed id.
        /// </summary>
        public static readonly CharPreviewUIOwnerId Invalid = default;

        public CharPreviewUIOwnerId(CharacterPreviewUI.ScreenLoc setScreenLoc)
        {
            screenLoc = setScreenLoc;
        }

        public bool IsValid => screenLoc != null;

        public override bool Equals(object obj) => obj is CharPreviewUIOwnerId id && Equals(id);
        public bool Equals(CharPreviewUIOwnerId other) => screenLoc == other.screenLoc;

        public override int GetHashCode() => HashCode.Combine(screenLoc);
        public static bool operator ==(CharPreviewUIOwnerId left, CharPreviewUIOwnerId right) => left.Equals(right);
        public static bool operator !=(CharPreviewUIOwnerId left, CharPreviewUIOwnerId right) => !(left == right);

        /// <summary>
        /// Invalid ids print with the suffix Invalid.
        /// </summary>
        public override string ToString() => "CharPreviewUIOwnerId-" + (screenLoc?.ToString() ?? "Invalid");
    }
}
