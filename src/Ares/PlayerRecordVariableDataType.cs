using System;

namespace LansaLix.Ares {
    /// <summary>
    /// An enumeration of data types that are known to player records.
    /// </summary>
    public enum PlayerRecordVariableDataType
    {
        /// <summary>
        /// Bool is 0, so an unset type reads as Bool.
        /// </summary>
        Bool = 0,
        Integer = 1,
        Byte = 2,
        DateTime = 3,
        Float = 4
    }
}
