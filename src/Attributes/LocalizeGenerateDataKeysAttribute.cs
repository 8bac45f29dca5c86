using System;

namespace LansaLix.SharedDataLoader
{
    /// <summary>
    /// Marks data classes whose localized fields get their string-table keys generated from the
    /// asset.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LocalizeGenerateDataKeysAttribute : Attribute
    {
    }
}
