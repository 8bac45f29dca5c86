using System;

namespace LansaLix.Ares
{
    /// <summary>
    /// Marks a string field that holds the guid of one connection descriptor, and from which set of
    /// descriptors it is picked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConnectionDescriptorReferenceAttribute : Attribute
    {
        public ConnectionDescriptorType DescriptorType { get; }

        public ConnectionDescriptorReferenceAttribute(ConnectionDescriptorType descriptorType)
        {
            DescriptorType = descriptorType;
        }
    }

    /// <summary>
    /// Marks a string array or list field whose entries are connection descriptor guids, all from
    /// the given set of descriptors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConnectionDescriptorListAttribute : Attribute
    {
        public ConnectionDescriptorType DescriptorType { get; }

        public ConnectionDescriptorListAttribute(ConnectionDescriptorType descriptorType)
        {
            DescriptorType = descriptorType;
        }
    }
}
