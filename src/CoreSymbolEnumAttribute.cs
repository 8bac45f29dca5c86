using System;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Marks an int field that holds the CoreSymbol hash of a value of enumType, so the inspector
    /// can show it as that enum; extensionsType is the class holding its symbol table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CoreSymbolEnumAttribute : PropertyAttribute
    {
        public Type EnumType { get; }
        public Type ExtensionsType { get; }

        public CoreSymbolEnumAttribute(Type enumType, Type extensionsType)
        {
            EnumType = enumType;
            ExtensionsType = extensionsType;
        }
    }
}
