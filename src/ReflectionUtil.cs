/*
 * Provides reflection helpers for classifying types and reading attributes. The attribute lookups
 * all pass inherit: true, so attributes declared on base members or base types count too.
 * FieldOrBackingFieldHasCustomAttribute combines the field and property checks through
 * GetPropertyOfBackingField. This lets an attribute placed on an auto-property be found when only
 * its backing field is being inspected. IsSubclass and FindMethod walk the BaseType chain
 * themselves rather than relying on a single reflection call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LansaLix.SharedDataLoader.UnityEngine;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class ReflectionUtil {
        public static bool IsStructOrClass(Type type) {
            return type.IsClass || IsStruct(type);
        }

        /// <summary>
        /// Enums and primitives are excluded, so decimal, DateTime and user structs count as
        /// structs but int and enum types do not.
        /// </summary>
        public static bool IsStruct(Type type) {
            // IsValueType means struct or primitive
            return type.IsValueType && !type.IsEnum && !type.IsPrimitive;
        }

        /// <summary>
        /// True for int? or bool?, but false for decimal? and for enum nullables, since IsPrimitive
        /// is false for those argument types.
        /// </summary>
        public static bool IsNullablePrimitive(Type type) {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                return type.GetGenericArguments().Any(t => t.IsValueType && t.IsPrimitive);
            }

            return false;
        }

        /// <summary>
        /// IsAssignableFrom also accepts the types themselves, not only their subclasses.
        /// </summary>
        public static bool IsScriptableObject(Type type) {
            if (typeof(UnityAsset).IsAssignableFrom(type)) {
                return true;
            }

            if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type)) {
                return true;
            }

            return false;
        }

        public static bool FieldHasCustomAttribute(FieldInfo field, Type attributeType) {
            return field.GetCustomAttributes(attributeType, inherit: true).Length != 0;
        }

        /// <summary>
        /// Returns the first matching attribute, or null when there is none.
        /// </summary>
        public static T GetFieldCustomAttribute<T>(FieldInfo field) where T : Attribute {
            var customAttributes = field.GetCustomAttributes(typeof(T), inherit: true);
            if (customAttributes.Length == 0) {
                return null;
            }

            return customAttributes[0] as T;
        }

        public static bool PropertyHasCustomAttribute(PropertyInfo prop, Type attributeType) {
            return prop.GetCustomAttributes(attributeType, inherit: true).Length != 0;
        }

        public static bool ObjectHasCustomAttribute(object value, Type attributeType) {
            if (value == null) {
                return false;
            }

            var type = value.GetType();
            return type.GetCustomAttributes(attributeType, inherit: true).Length != 0;
        }

        /// <summary>
        /// Checks the field first; only if that fails does it look for an auto-property owning this
        /// field and check the property.
        /// </summary>
        public static bool FieldOrBackingFieldHasCustomAttribute(FieldInfo field, IEnumerable<PropertyInfo> propertyInfos, Type attributeType) {
            if (FieldHasCustomAttribute(field, attributeType)) {
                return true;
            }

            var backingProperty = GetPropertyOfBackingField(field, propertyInfos);
            if (backingProperty != null && PropertyHasCustomAttribute(backingProperty, attributeType)) {
                return true;
            }

            return false;
        }

        public static PropertyInfo GetPropertyOfBackingField(FieldInfo field, IEnumerable<PropertyInfo> propertyInfos) {
            var suffix = ">k__BackingField";
            if (field.Name.EndsWith(suffix)) {
                // Strips the leading '<' and the suffix, e.g. "<Speed>k__BackingField" (22 chars)
                // gives Substring(1, 22 - 1 - 16 = 5) = "Speed". Fields without the suffix yield
                // null.
                var propertyName = field.Name.Substring(1, field.Name.Length - 1 - suffix.Length);
                return propertyInfos.FirstOrDefault(p => p.Name == propertyName);
            }

            return null;
        }

        public static bool ClassHasCustomAttribute(Type classType, Type attributeType) {
            return classType.GetCustomAttributes(attributeType, inherit: true).Length != 0;
        }

        public static T GetClassCustomAttribute<T>(Type classType) where T : Attribute {
            var customAttributes = classType.GetCustomAttributes(typeof(T), inherit: true);
            if (customAttributes.Length == 0) {
                return null;
            }

            return customAttributes[0] as T;
        }

        /// <summary>
        /// The walk starts at subClassType itself, so a type counts as its own subclass. Generic
        /// types in the chain are reduced to their definitions, so passing typeof(Foo&lt;&gt;)
        /// matches Foo&lt;int&gt;. A closed generic baseClassType is never equal to such a
        /// definition. Interfaces are not checked, and the walk stops before object.
        /// </summary>
        public static bool IsSubclass(Type baseClassType, Type subClassType) {
            while (subClassType != null && subClassType != typeof(object)) {
                var cur = subClassType.IsGenericType ? subClassType.GetGenericTypeDefinition() : subClassType;
                if (baseClassType == cur) {
                    return true;
                }

                subClassType = subClassType.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Walks up the hierarchy because GetMethod on a derived type does not return private
        /// methods declared in base classes. If one type declares several overloads with this name,
        /// GetMethod throws AmbiguousMatchException.
        /// </summary>
        public static MethodInfo FindMethod(Type type, string methodName) {
            while (type != null) {
                var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null) {
                    // Found method
                    return method;
                }

                // Check parent class
                type = type.BaseType;
            }

            return null;
        }
    }
}
