using System;

namespace LansaLix.Ares
{
    /// <summary>
    /// On a string field holding the guid of a data asset: the inspector shows it as a reference
    /// to an asset of the given type, under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScriptableObjectToGuidAttribute : Attribute
    {
        public string PropertyName { get; }
        public Type Type { get; }

        /// <summary>
        /// Without a name the field's own name is shown.
        /// </summary>
        public ScriptableObjectToGuidAttribute(Type type)
            : this(null, type)
        {
        }

        public ScriptableObjectToGuidAttribute(string propertyName, Type type)
        {
            PropertyName = propertyName;
            Type = type;
        }
    }
}
