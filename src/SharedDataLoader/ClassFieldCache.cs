using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LansaLix.SharedDataLoader
{
/// <summary>
/// Per-type map from field name to FieldInfo, built once per type on first lookup; not thread-safe.
/// </summary>
public sealed class ClassFieldCache
{
    public FieldInfo GetFieldInfo(Type type, string fieldName)
    {
        if (!cache.ContainsKey(type))
        {
            var fields = new Dictionary<string, FieldInfo>();
            cache[type] = fields;
            // Includes non-public and inherited instance fields, so private and base-class fields
            // are matched by name.
            foreach (FieldInfo fieldInfo in CoreUtilShared.GetAllFieldsInHierarchy(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                
                // Hack for OrderedRoomDefLayouts to allow there to be multiple fields with the same name e.g. additional rooms in
                // a future version.  We don't want to hit this assert and skip the deserialization of these fields in old clients so we don't
                // break online service.
                if (!fields.ContainsKey(fieldInfo.Name))
                {
                    fields.Add(fieldInfo.Name, fieldInfo);
                }
            }
        }

        if (!cache[type].TryGetValue(fieldName, out FieldInfo cachedFieldInfo))
        {
            // Null tells the deserializer to skip the stored field using its skip size.
            return null;
        }

        return cachedFieldInfo;
    }
    
    private Dictionary<Type, Dictionary<string, FieldInfo>> cache = new Dictionary<Type, Dictionary<string, FieldInfo>>();
}
} // namespace LansaLix.SharedDataLoader
