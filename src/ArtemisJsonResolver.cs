/*
 * Customizes Json.NET so that only fields are serialized: public fields and fields marked
 * [JsonProperty] or Unity's [SerializeField]. Every member's value provider is wrapped in
 * ArtemisValueProvider, which keeps the MemberInfo so CreateProperties can read attributes from it
 * later. For each writable field renamed through [JsonProperty], CreateProperties adds a
 * write-only copy under the field's own name, so input can use either name. When UseConstructor is
 * set, objects are created through Activator.CreateInstance instead of Json.NET's default creator.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LansaLix
{
    public sealed class ArtemisJsonResolver : DefaultContractResolver
    {
        /// <summary>
        /// When true, CreateObjectContract swaps in a creator that calls Activator.CreateInstance
        /// for the contract's type.
        /// </summary>
        public bool UseConstructor { get; set; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = base.GetSerializableMembers(objectType);
            // The filter drops every property and any field that is not public, [JsonProperty] or
            // [SerializeField].
            members.RemoveAll(ShouldNotSerializeMember);
            return members;
        }

        protected override IValueProvider CreateMemberValueProvider(MemberInfo member)
        {
            // Use a custom value provider so we can unwrap the member in the serializer callbacks
            IValueProvider provider = base.CreateMemberValueProvider(member);
            // Every member gets this wrapper, so the cast in CreateProperties can expect one.
            IValueProvider wrapperProvider = new ArtemisValueProvider(provider, member);
            return wrapperProvider;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
            int propertyCount = properties.Count;
            // The count is taken before the loop, so the clones appended below are not visited
            // again.
            for (int i = 0; i < propertyCount; ++i)
            {
                JsonProperty jsonProperty = properties[i];
                // Properties that cannot be set get no alias, because the alias is only ever used
                // for reading input.
                if (!jsonProperty.Writable)
                {
                    continue;
                }

                MemberInfo memberInfo = (jsonProperty.ValueProvider as ArtemisValueProvider).member;

                JsonPropertyAttribute[] attributes = (JsonPropertyAttribute[])memberInfo.GetCustomAttributes(typeof(JsonPropertyAttribute), false);
                // No alias is needed when there is no [JsonProperty], no rename, or the rename
                // matches the field name.
                if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].PropertyName) || attributes[0].PropertyName == memberInfo.Name)
                {
                    continue;
                }
                // Calls the protected Object.MemberwiseClone through reflection to get a shallow
                // copy of the property.
                JsonProperty clone = (JsonProperty)jsonProperty.GetType().GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(jsonProperty, new object[]{});
                // The copy is never written out, so output keeps only the attributed name while
                // input also accepts the field name. For example, a field hp with
                // [JsonProperty("health")] reads from both "health" and "hp" and writes only
                // "health".
                clone.Readable = false;
                clone.PropertyName = memberInfo.Name;
                properties.Add(clone);
            }

            return properties;
        }

        /// <summary>
        /// Returns true for members that GetSerializableMembers should remove.
        /// </summary>
        private static bool ShouldNotSerializeMember(MemberInfo member)
        {
            if (!(member is FieldInfo fieldInfo))
            {
                return true;
            }
            if (fieldInfo.IsPublic)
            {
                return false;
            }
            if (fieldInfo.IsDefined(typeof(JsonPropertyAttribute)))
            {
                return false;
            }
            if (fieldInfo.IsDefined(typeof(SerializeField)))
            {
                return false;
            }
            return true;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            
            //hack: This allows us to use the default constructor and ignore initializers
            if (UseConstructor)
            {
                contract.DefaultCreator = () =>
                {
                    return Activator.CreateInstance(objectType);
                };
            }
            
            return contract;
        }
    }

    /// <summary>
    /// Passes every get and set through to the wrapped provider unchanged and exposes the member it
    /// was built for.
    /// </summary>
    public sealed class ArtemisValueProvider : IValueProvider
    {
        private IValueProvider provider;
        public MemberInfo member;

        public ArtemisValueProvider(IValueProvider setProvider, MemberInfo setMember)
        {
            provider = setProvider;
            member = setMember;
        }

        public object GetValue(object target)
        {
            return provider.GetValue(target);
        }

        public void SetValue(object target, object value)
        {
            provider.SetValue(target, value);
        }
    }
}
