/*
 * Reads a YAML scalar holding a list of integers as one run of hex digits and turns it into a
 * List<T>, or into a list of an enum whose underlying type is T. Each element takes a fixed number
 * of hex characters. When unswizzling is set, an element's byte pairs are reversed before the
 * parse delegate runs. Every value is also passed to the binary serializer between list begin and
 * end calls. Writing YAML is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization;

namespace LansaLix.SharedDataLoader
{
    public sealed class ListTypeConverter<T> : IYamlTypeConverter
    {
        private static readonly Type _listType = typeof(List<T>);
        private bool _requiresUnswizzling;
        private StringTypeConverter _stringTypeConverter;
        private int _numCharsPerElement = 1;

        public ListTypeConverter(int numCharsPerElement, bool requiresUnswizzling, StringTypeConverter stringTypeConverter)
        {
            _numCharsPerElement = numCharsPerElement;
            _requiresUnswizzling = requiresUnswizzling;
            _stringTypeConverter = stringTypeConverter;
        }

        public object ReadYaml(IParser parser, Type type, IAresBinarySerializer binarySerializer)
        {
            string hexCharBytes = parser.Expect<Scalar>().Value;
            // Integer division drops trailing characters that don't fill a whole element; 10
            // characters at 8 per element give one element.
            int listSize = hexCharBytes.Length / _numCharsPerElement;

            Type enumType = IsListOfEnum(type) ? GetListEnumType(type) : null;
            
            IList result = null;
            if (enumType == null)
            {
                result = new List<T>(listSize);
            }
            else
            {
                // Enum lists are made by reflection because T is only the underlying numeric type,
                // not the enum itself.
                result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(enumType));
            }
            
            binarySerializer.SerializeListBegin(type);
            
            for (int i = 0; i < listSize; i++)
            {
                string item = hexCharBytes.Substring(i * _numCharsPerElement, _numCharsPerElement);

                if (_requiresUnswizzling)
                {
                    char[] unswizzledCharArray = item.ToCharArray();
                    // unswizzle the hex bytes
                    for (int index = 0; index < item.Length; index += 2)
                    {
                        int charIndexInSwizzled = item.Length-2-index;
                        unswizzledCharArray[index] = item[charIndexInSwizzled];
                        unswizzledCharArray[index + 1] = item[charIndexInSwizzled + 1];
                    }
                    
                    item = new string(unswizzledCharArray);
                }

                T itemValue = _stringTypeConverter(item);

                if (enumType == null)
                {
                    result.Add(itemValue);
                    binarySerializer.SerializePrimitive(Type.GetTypeCode(typeof(T)), itemValue);
                }
                else
                {
                    // Enum.ToObject turns the numeric value into the enum type so it can go into
                    // the enum-typed list.
                    result.Add(Enum.ToObject(enumType, itemValue));
                    binarySerializer.SerializeEnum(enumType, itemValue);
                }
            }
            
            binarySerializer.SerializeListEnd(result.Count);
            return result;
        }

        /// <summary>
        /// Matches exactly List&lt;T&gt;, or List&lt;E&gt; where E is an enum backed by T, so the
        /// int converter also handles lists of int-backed enums.
        /// </summary>
        public bool Accepts(Type type)
        {
            if (type == _listType)
            {
                return true;
            }

            if (IsListOfEnum(type) && GetListEnumUnderlyingType(type) == typeof(T))
            {
                return true;
            }

            return false;
        }

        public void WriteYaml(IEmitter emitter, object value, Type type)
        {
            throw new NotSupportedException();
        }

        private static bool IsListOfEnum(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type[] genericArguments = type.GetGenericArguments();
                return genericArguments.Length > 0 && genericArguments[0].IsEnum;
            }

            return false;
        }

        private static Type GetListEnumType(Type type)
        {
            return type.GetGenericArguments()[0];
        }

        private static Type GetListEnumUnderlyingType(Type type)
        {
            return type.GetGenericArguments()[0].GetEnumUnderlyingType();
        }

        /// <summary>
        /// Parses the hex digits of one element, already unswizzled if needed, into a T.
        /// </summary>
        public delegate T StringTypeConverter(string str);
    }

}
