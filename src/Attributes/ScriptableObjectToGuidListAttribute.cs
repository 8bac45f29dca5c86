using System;

namespace LansaLix.Ares
{
    /// <summary>
    /// Like ScriptableObjectToGuid, for a field holding a list of guids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScriptableObjectToGuidListAttribute : Attribute
    {
        public string PropertyName { get; }
        public Type Type { get; }

        public ScriptableObjectToGuidListAttribute(string propertyName, Type type)
        {
            PropertyName = propertyName;
            Type = type;
        }
    }
}
