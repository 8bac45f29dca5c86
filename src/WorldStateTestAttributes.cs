using System;
using System.Reflection;

namespace LansaLix
{
    //  Attributes for the C# reflection tests in WorldStateTest.cs, to check that all members are correctly
    //  hashed, deep-copied (CopyTo), and randomized
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class WsNotCopiedAttribute : Attribute { } //  Not deep-copied
    [AttributeUsage(AttributeTargets.Field)]
    public class WsRefCopiedAttribute : Attribute { } //  Reference copied (not deep-copied)
    [AttributeUsage(AttributeTargets.Field)]
    public class WsNullOkAttribute : Attribute { } //  Nulls are okay: don't warn if null
    [AttributeUsage(AttributeTargets.Field)]
    public class WsNoVerifyHashAttribute : Attribute { } //  Don't check hashing of this field (check it manually)
    [AttributeUsage(AttributeTargets.Field)]
    public class WsDontRandAttribute : Attribute { } //  Don't check the WorldRandom of this field (check it manually)
    [AttributeUsage(AttributeTargets.Field)]
    public class WsDontAddRandAttribute : Attribute { } //  Don't check the AddRand of this field (check it manually)
    [AttributeUsage(AttributeTargets.Field)]
    public class WsLabelAttribute : Attribute //  Label this field for the test output 
    {
        public readonly string label;
        public WsLabelAttribute(string setLabel) => label = setLabel;
    }


    /// <summary>
    /// Gives the reflection tests a way to build classes that need a factory. The named static
    /// method must take no parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class WsCreateInstanceAttribute : Attribute
    {
        public readonly string createInstanceFnName;
        public WsCreateInstanceAttribute(string setCreateInstanceFnName) => createInstanceFnName = setCreateInstanceFnName;
        public object CreateInstance(Type classType)
        {
            // Public and non-public static methods are both searched. If the method is missing,
            // this logs an error and returns null.
            var method = classType.GetMethod(createInstanceFnName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (method == null)
            {
                Log.Error(LogGroups.Engine, $"Static method {createInstanceFnName} not found in class {classType}");
                return null;
            }
            return method.Invoke(null, new object[0]);
        }
    }

}
