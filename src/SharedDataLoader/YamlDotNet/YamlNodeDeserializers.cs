// Adapter over the YamlDotNet package: the stock node deserializers of the asset loader's deserializer
// (LansaLix.SharedDataLoader.YamlDotNet.Serialization.NodeDeserializers). Objects are filled field by field,
// as Unity serializes them; each value read is handed to the binary serializer in the order the binary
// reader (SoBinaryDeserializer) expects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;

namespace LansaLix.SharedDataLoader.YamlDotNet.Serialization.NodeDeserializers
{
    /// <summary>Hands the value to the first type converter that accepts its type.</summary>
    public sealed class TypeConverterNodeDeserializer : INodeDeserializer
    {
        /// <summary>
        /// The list is stored by reference, so converters the caller adds later are also consulted.
        /// Converters are tried in list order, so an earlier converter that accepts a type shadows
        /// any later one.
        /// </summary>
        private readonly List<IYamlTypeConverter> converters;

        public TypeConverterNodeDeserializer(List<IYamlTypeConverter> converters)
        {
            this.converters = converters;
        }

        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            // The first converter whose Accepts returns true reads the node itself, binary output
            // included. The later converters are never asked, even if that read throws.
            foreach (IYamlTypeConverter converter in converters)
            {
                if (converter.Accepts(expectedType))
                {
                    value = converter.ReadYaml(reader, expectedType, binarySerializer);
                    return true;
                }
            }
            // Returning false with the parser untouched lets the caller offer the same node to the
            // next deserializer.
            value = null;
            return false;
        }
    }

    /// <summary>A plain "~", "null" or empty scalar reads as null (strings included).</summary>
    public sealed class NullNodeDeserializer : INodeDeserializer
    {
        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            value = null;
            // Peek does not consume, so a scalar that is not null stays in place for the
            // deserializers after this one.
            Scalar scalar = reader.Peek<Scalar>();
            // Only plain, unquoted scalars count. `name: null` reads as null, while `name: "null"`
            // is quoted and falls through to be read as the string "null".
            if (scalar == null || !scalar.IsPlainImplicit || !IsNull(scalar.Value))
                return false;
            // A null-looking scalar for a non-nullable value type such as int is declined here and
            // goes on to ScalarNodeDeserializer. Nullable value types and reference types accept
            // it.
            if (expectedType.IsValueType && Nullable.GetUnderlyingType(expectedType) == null)
                return false;
            reader.MoveNext();
            // The null marker is written only after the event is consumed, so the binary output
            // never gets a null for a node that was left in the stream.
            binarySerializer?.SerializeNull();
            return true;
        }

        private static bool IsNull(string value)
        {
            // Matching is exact: "null", "Null" and "NULL" are null, but "nUll" is not.
            return value == null || value == "" || value == "~" || value == "null" || value == "Null" || value == "NULL";
        }
    }

    /// <summary>Strings, numbers, booleans (0/1 or true/false), enums (by number or name), chars and Guids.</summary>
    public sealed class ScalarNodeDeserializer : INodeDeserializer
    {
        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            value = null;
            Scalar scalar = reader.Peek<Scalar>();
            // Mapping and sequence events return false here and are left for the array, list and
            // object deserializers.
            if (scalar == null)
                return false;
            // Nullable types are unwrapped, so "5" for an int? field is parsed and written as an
            // Int32.
            Type type = Nullable.GetUnderlyingType(expectedType) ?? expectedType;
            // A scalar with a null Value is treated as the empty string from here on.
            string text = scalar.Value ?? "";

            if (type.IsEnum)
            {
                // For enums and Guids the event is consumed before parsing, so a parse failure
                // leaves the parser past the scalar. Primitives, further down, are consumed only
                // after a successful parse.
                reader.MoveNext();
                object underlying;
                Type underlyingType = type.GetEnumUnderlyingType();
                // Text starting with a digit or '-' is read as a number: "2" becomes the long 2,
                // converted to the enum's underlying type. Undefined values still pass through
                // Enum.ToObject. Other text is matched to member names case-insensitively, so
                // "fire" finds Fire.
                if (text.Length > 0 && (char.IsDigit(text[0]) || text[0] == '-'))
                    underlying = Convert.ChangeType(long.Parse(text, CultureInfo.InvariantCulture), underlyingType, CultureInfo.InvariantCulture);
                else
                    underlying = Convert.ChangeType(Enum.Parse(type, text, true), underlyingType, CultureInfo.InvariantCulture);
                value = Enum.ToObject(type, underlying);
                // The binary writer receives the underlying integral value, not the boxed enum.
                binarySerializer?.SerializeEnum(type, underlying);
                return true;
            }

            if (type == typeof(Guid))
            {
                reader.MoveNext();
                value = new Guid(text);
                // The original text is written, not the parsed Guid. Parsing first still makes
                // malformed text throw before anything is written.
                binarySerializer?.SerializeGuid(text);
                return true;
            }

            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    // Only "1" or "true" in any casing gives true. "0", "yes", "on" and "" all
                    // give false.
                    value = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                    break;
                case TypeCode.String:
                    value = text;
                    break;
                case TypeCode.Char:
                    // Only the first character is kept: "abc" becomes 'a', and an empty scalar
                    // becomes '\0'.
                    value = text.Length > 0 ? text[0] : '\0';
                    break;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // ParseNumber returns a long, ulong, double or decimal, and Convert.ChangeType
                    // then narrows it with overflow checks. For example, "300" for a Byte parses
                    // to the long 300 and then throws OverflowException. A Single goes through
                    // double, so ".inf" becomes float infinity.
                    value = Convert.ChangeType(ParseNumber(text, typeCode), type, CultureInfo.InvariantCulture);
                    break;
                default:
                    // Types with no handled type code, such as DateTime or plain objects, decline
                    // here without consuming the event.
                    return false;
            }
            reader.MoveNext();
            // The type code comes from the unwrapped type, so nullable and plain fields produce
            // the same binary record.
            binarySerializer?.SerializePrimitive(typeCode, value);
            return true;
        }

        private static object ParseNumber(string text, TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Single:
                case TypeCode.Double:
                    // Both the YAML spellings and the .NET spellings of infinity and NaN are
                    // recognised. Other casings, such as ".INF", go on to double.Parse.
                    if (text == ".inf" || text == ".Inf" || text == "Infinity")
                        return double.PositiveInfinity;
                    if (text == "-.inf" || text == "-.Inf" || text == "-Infinity")
                        return double.NegativeInfinity;
                    if (text == ".nan" || text == ".NaN" || text == "NaN")
                        return double.NaN;
                    // NumberStyles.Float allows a sign, a decimal point, an exponent ("1e3" gives
                    // 1000) and surrounding whitespace, but not thousands separators.
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case TypeCode.Decimal:
                    return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case TypeCode.UInt64:
                    // UInt64 gets its own branch because values above long.MaxValue, such as
                    // 18446744073709551615, would not fit the long path.
                    return ulong.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                default:
                    // NumberStyles.Integer rejects a decimal point, so "1.5" for an int field
                    // throws. A negative value for an unsigned type parses here and then fails in
                    // ChangeType.
                    return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>T[] from a sequence.</summary>
    public sealed class ArrayNodeDeserializer : INodeDeserializer
    {
        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            value = null;
            // Accept only checks the current event, so a type mismatch leaves the parser unchanged
            // for the next deserializer.
            if (!expectedType.IsArray || !reader.Accept<SequenceStart>())
                return false;
            Type itemType = expectedType.GetElementType();
            reader.Expect<SequenceStart>();
            // The begin marker is written first, so every element's binary output is nested
            // between begin and end. The element count is only known at the end.
            binarySerializer?.SerializeArrayBegin(itemType);
            // Elements are buffered in a list because the sequence length is unknown until
            // SequenceEnd.
            List<object> items = new List<object>();
            while (!reader.Accept<SequenceEnd>())
                items.Add(nestedObjectDeserializer(reader, itemType, binarySerializer));
            reader.Expect<SequenceEnd>();
            // An empty `[]` gives a zero-length array, recorded as a begin followed by an end with
            // count 0.
            Array array = Array.CreateInstance(itemType, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);
            binarySerializer?.SerializeArrayEnd(array.Length);
            value = array;
            return true;
        }
    }

    /// <summary>List&lt;T&gt; from a sequence.</summary>
    public sealed class CollectionNodeDeserializer : INodeDeserializer
    {
        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            value = null;
            // Only the exact List<T> type matches. Subclasses of List<T> and interfaces such as
            // IList<T> are left to other deserializers.
            if (!expectedType.IsGenericType || expectedType.GetGenericTypeDefinition() != typeof(List<>) || !reader.Accept<SequenceStart>())
                return false;
            Type itemType = expectedType.GetGenericArguments()[0];
            reader.Expect<SequenceStart>();
            binarySerializer?.SerializeListBegin(itemType);
            // The list is built with its parameterless constructor and filled through the
            // non-generic IList. An item of the wrong type therefore fails at Add.
            IList list = (IList)Activator.CreateInstance(expectedType);
            while (!reader.Accept<SequenceEnd>())
                list.Add(nestedObjectDeserializer(reader, itemType, binarySerializer));
            reader.Expect<SequenceEnd>();
            binarySerializer?.SerializeListEnd(list.Count);
            value = list;
            return true;
        }
    }

    /// <summary>
    /// An object from a mapping of field names to values: the fields (public or not, the type's and its bases')
    /// are matched by name. Fields the type lacks are skipped when unmatched ones are ignored, else it fails.
    /// </summary>
    public sealed class ObjectNodeDeserializer : INodeDeserializer
    {
        /// <summary>
        /// Both dependencies are functions, read anew for every object, so a change in the factory
        /// or in the ignore setting applies from the next mapping on.
        /// </summary>
        private readonly Func<IObjectFactory> objectFactory;
        private readonly Func<bool> ignoreUnmatched;
        /// <summary>
        /// Holds a name-to-field map for each object type, built on first use and never cleared.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        public ObjectNodeDeserializer(Func<IObjectFactory> objectFactory, Func<bool> ignoreUnmatched)
        {
            this.objectFactory = objectFactory;
            this.ignoreUnmatched = ignoreUnmatched;
        }

        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            value = null;
            if (!reader.Accept<MappingStart>())
                return false;
            Type implementationType = Nullable.GetUnderlyingType(expectedType) ?? expectedType;
            // Abstract types and interfaces cannot be instantiated. Primitives and strings are
            // rejected so that a mapping is never forced into them.
            if (implementationType.IsAbstract || implementationType.IsInterface || implementationType.IsPrimitive || implementationType == typeof(string))
                return false;

            reader.Expect<MappingStart>();
            // The object is created before any key is read, so fields absent from the YAML keep
            // the values the factory gave them.
            value = objectFactory().Create(implementationType);
            binarySerializer?.SerializeObjectBegin(implementationType);
            int numFields = 0;
            while (!reader.Accept<MappingEnd>())
            {
                // Keys must be scalars. A mapping or sequence used as a key makes Expect throw.
                Scalar key = reader.Expect<Scalar>();
                FieldInfo field = GetField(implementationType, key.Value);
                if (field == null)
                {
                    if (!ignoreUnmatched())
                        throw new YamlException(key.Start, key.End, "Field '" + key.Value + "' not found on type '" + implementationType.FullName + "'.");
                    // A skipped key's whole value, nested content included, is consumed without
                    // writing anything to the binary output.
                    reader.SkipThisAndNestedEvents();
                    continue;
                }
                // Fields are written in YAML order, not declaration order, each bracketed by its
                // name and an end marker.
                binarySerializer?.SerializeObjectFieldBegin(field.Name);
                object fieldValue = nestedObjectDeserializer(reader, field.FieldType, binarySerializer);
                binarySerializer?.SerializeObjectFieldEnd();
                // Because value is typed object, a struct is boxed here, and SetValue changes that
                // same box that is returned.
                field.SetValue(value, fieldValue);
                // Only matched fields are counted. A key that appears twice sets the field twice,
                // with the last value winning, and adds 2 to the count.
                numFields++;
            }
            reader.Expect<MappingEnd>();
            binarySerializer?.SerializeObjectEnd(numFields);
            return true;
        }

        private FieldInfo GetField(Type type, string name)
        {
            if (!fieldCache.TryGetValue(type, out Dictionary<string, FieldInfo> fields))
            {
                fields = new Dictionary<string, FieldInfo>();
                // The walk goes from the type up through its base types, stopping before object,
                // so derived fields are recorded first.
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fieldInfo in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        // The first name seen wins. If a derived class and its base both declare
                        // m_Id, only the derived field can be filled.
                        if (!fields.ContainsKey(fieldInfo.Name))
                            fields.Add(fieldInfo.Name, fieldInfo);
                    }
                }
                fieldCache.Add(type, fields);
            }
            // Lookup is exact and case-sensitive. An unknown name yields null.
            fields.TryGetValue(name, out FieldInfo field);
            return field;
        }
    }
}
