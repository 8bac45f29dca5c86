/*
 * A class attribute that names the string table for an asset type; GetStringTableName reads it and
 * otherwise uses the default table.
 */
using System;

namespace LansaLix
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LocTableAttribute : Attribute
    {
        public string StringTableName { get; private set; }

        public LocTableAttribute(string stringTableName)
        {
            StringTableName = stringTableName;
        }
    }
}
