using System;

namespace LansaLix.Attributes
{
    /// <summary>
    /// Marks data classes that are serialized as JSON objects inside their asset.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class JsonClassSerializationAttribute : Attribute
    {
    }
}
