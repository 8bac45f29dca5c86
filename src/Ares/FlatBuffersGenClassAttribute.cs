using System;

namespace LansaLix.Ares
{
    //  Marks a generated Fb* struct with the class it packs and unpacks
    [AttributeUsage(AttributeTargets.Struct)]
    public class FlatBuffersGenClassAttribute : Attribute
    {
        public Type GenClass { get; }

        public FlatBuffersGenClassAttribute(Type genClass)
        {
            GenClass = genClass;
        }
    }
}
