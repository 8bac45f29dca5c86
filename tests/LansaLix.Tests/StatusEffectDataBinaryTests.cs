using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    public class StatusEffectDataBinaryTests
    {
        const long MainObjectFileID = 11400000;
        const string AssetFileGuid = "0b8e5ad2c43f4b0d9a6f3e1c7d2b4a91";

        /// <summary>
        /// An asset library over one status effect asset, served as the binary bytes the
        /// serializer wrote, the way the standalone client serves its binary asset bundle.
        /// </summary>
        sealed class OneAssetLibrary : AssetLibrary
        {
            readonly string dataId;
            readonly byte[] binary;

            public OneAssetLibrary(string setDataId, byte[] setBinary) : base(false)
            {
                dataId = setDataId;
                binary = setBinary;
            }

            protected override AssetLibraryManifest CreateManifest()
            {
                var manifest = new AssetLibraryManifest();
                manifest.entries.Add(new AssetLibraryManifest.Entry
                {
                    assetID = new AssetID(MainObjectFileID, AssetFileGuid),
                    name = "StatusEffects/Burning",
                    className = typeof(StatusEffectData).FullName,
                    classType = typeof(StatusEffectData),
                    dataId = dataId,
                });
                return manifest;
            }

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
            {
                return new YamlTextResult(new MemoryStream(binary));
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Stops at UnityAsset: its file id and guid are the asset's own address, which the library
            // sets from the manifest rather than reading it from the data.
            for (Type t = type; t != null && t != typeof(LansaLix.SharedDataLoader.UnityEngine.UnityAsset); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.Name.Contains("<"))
                    {
                        continue;
                    }

                    Type fieldType = field.FieldType;
                    if (fieldType.IsPrimitive || fieldType == typeof(string) || fieldType.IsEnum || fieldType == typeof(List<string>))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the asset's own primitive, string, enum and string list fields, in the token
        /// layout the deserializer reads.
        /// </summary>
        static byte[] Write(StatusEffectData data)
        {
            var serializer = new SoBinarySerializer();
            serializer.Open(0x5eed1234u);
            serializer.SerializeObjectBegin(typeof(StatusEffectData));
            int numFields = 0;
            foreach (FieldInfo field in SerializedFields(typeof(StatusEffectData)))
            {
                object value = field.GetValue(data);
                serializer.SerializeObjectFieldBegin(field.Name);
                if (value == null)
                {
                    serializer.SerializeNull();
                }
                else if (field.FieldType.IsEnum)
                {
                    serializer.SerializeEnum(field.FieldType, value);
                }
                else if (value is List<string> list)
                {
                    serializer.SerializeListBegin(typeof(string));
                    foreach (string item in list)
                    {
                        serializer.SerializePrimitive(TypeCode.String, item);
                    }
                    serializer.SerializeListEnd(list.Count);
                }
                else
                {
                    serializer.SerializePrimitive(Type.GetTypeCode(field.FieldType), value);
                }
                serializer.SerializeObjectFieldEnd();
                numFields++;
            }
            serializer.SerializeObjectEnd(numFields);
            serializer.Close();
            Assert.False(serializer.HadError());
            return serializer.GetSerializedBytes();
        }

        static void Set(StatusEffectData data, string fieldName, object value)
        {
            FieldInfo field = null;
            for (Type t = data.GetType(); field == null && t != null; t = t.BaseType)
            {
                field = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            }
            Assert.NotNull(field);
            field.SetValue(data, value);
        }

        [Fact]
        public void StatusEffectDataReadsBackEqualThroughTheAssetLibrary()
        {
            var written = (StatusEffectData)Activator.CreateInstance(typeof(StatusEffectData));
            Set(written, "id", "Burn0001");
            Set(written, "statusEffectName", "StatusEffect-Burning-Name");
            Set(written, "description", "StatusEffect-Burning-Description");
            Set(written, "maxStacks", 5);
            Set(written, "isChanneled", true);
            Set(written, "isEffectCountdown", true);
            Set(written, "effectCountdownCount", 3);
            Set(written, "visualizeInUILocation", VisualizeInUILocation.VisibleForSourcePlayerOnly);
            Set(written, "statAdjustmentMode", StatusEffectStatAdjustmentMode.PerStatusEffect);
            Set(written, "overwritesStatuses", new List<string> { "Chill0001", "Wet00001" });

            byte[] binary = Write(written);

            var assetLibrary = new OneAssetLibrary(written.Guid, binary);
            assetLibrary.Initialize();
            Assert.True(assetLibrary.TryGetData("Burn0001", out StatusEffectData read));

            Assert.NotSame(written, read);
            Assert.True(read.IsLoaded);
            Assert.Equal(AssetFileGuid, read.GetGuid());
            Assert.Equal(MainObjectFileID, read.GetFileID());
            foreach (FieldInfo field in SerializedFields(typeof(StatusEffectData)))
            {
                object expected = field.GetValue(written);
                object actual = field.GetValue(read);
                if (expected is IEnumerable expectedItems && !(expected is string))
                {
                    Assert.Equal(expectedItems, (IEnumerable)actual);
                }
                else
                {
                    Assert.Equal(expected, actual);
                }
            }

            Assert.Equal("Burn0001", read.Guid);
            Assert.Equal("StatusEffect-Burning-Name", read.NameKey);
            Assert.Equal(5, read.MaxStacks);
            Assert.True(read.IsChanneled);
            Assert.Equal(StatusEffectStatAdjustmentMode.PerStatusEffect, read.GetStatAdjustmentMode());
            Assert.Equal(new[] { "Chill0001", "Wet00001" }, read.OverwritesStatuses);

            // A second lookup gives the same loaded instance.
            Assert.True(assetLibrary.TryGetData("Burn0001", out StatusEffectData again));
            Assert.Same(read, again);
        }
    }
}
