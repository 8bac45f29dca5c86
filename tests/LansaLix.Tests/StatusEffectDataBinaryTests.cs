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

        const string BurningYaml =
            "--- !u!114 &11400000\n" +
            "MonoBehaviour:\n" +
            "  m_ObjectHideFlags: 0\n" +
            "  m_Script: {fileID: 11500000, guid: 5f1c3b7e9a2d4c6e8b0a1f3d5c7e9b2a, type: 3}\n" +
            "  m_Name: Burning\n" +
            "  id: Burn0001\n" +
            "  statusEffectName: StatusEffect-Burning-Name\n" +
            "  description: StatusEffect-Burning-Description\n" +
            "  assetAddressIcon:\n" +
            "    m_AssetGUID: 7d3e0f2a9c8b4e1d6a5f4c3b2e1d0a9f\n" +
            "    m_SubObjectName: \n" +
            "  visualizeInUILocation: 4\n" +
            "  maxStacks: 5\n" +
            "  isChanneled: 1\n" +
            "  overwritesStatuses:\n" +
            "  - Chill0001\n" +
            "  - Wet00001\n" +
            "  isEffectCountdown: 1\n" +
            "  effectCountdownCount: 3\n" +
            "  statAdjustmentMode: 1\n";

        /// <summary>
        /// An asset library over one status effect asset, served either as its YAML text (writing
        /// the binary through the serializer while parsing, as the editor library does) or as the
        /// binary bytes written then, as the standalone client serves its bundle.
        /// </summary>
        sealed class OneAssetLibrary : AssetLibrary
        {
            readonly byte[] binary;
            public byte[] writtenBinary;

            public OneAssetLibrary(byte[] setBinary) : base(false)
            {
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
                    dataId = "Burn0001",
                });
                return manifest;
            }

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
            {
                return binary != null ? new YamlTextResult(new MemoryStream(binary)) : new YamlTextResult(BurningYaml, CoreCRC.GenerateCRC(BurningYaml));
            }

            protected override bool ShouldWriteBinary()
            {
                return true;
            }

            protected override void WriteBinaryToCacheFile(SoBinarySerializer binarySerializer, AssetLibraryManifest.Entry entry)
            {
                Assert.False(binarySerializer.HadError());
                writtenBinary = binarySerializer.GetSerializedBytes();
            }
        }

        static StatusEffectData Load(OneAssetLibrary assetLibrary)
        {
            assetLibrary.Initialize();
            Assert.True(assetLibrary.TryGetData("Burn0001", out StatusEffectData data));
            return data;
        }

        [Fact]
        public void StatusEffectDataWrittenWhileParsingYamlReadsBackEqualFromBinary()
        {
            var yamlLibrary = new OneAssetLibrary(null);
            StatusEffectData fromYaml = Load(yamlLibrary);
            Assert.NotNull(yamlLibrary.writtenBinary);

            var binaryLibrary = new OneAssetLibrary(yamlLibrary.writtenBinary);
            StatusEffectData read = Load(binaryLibrary);

            Assert.NotSame(fromYaml, read);
            Assert.True(read.IsLoaded);
            Assert.Equal(AssetFileGuid, read.GetGuid());
            Assert.Equal(MainObjectFileID, read.GetFileID());
            for (Type t = typeof(StatusEffectData); t != typeof(LansaLix.SharedDataLoader.UnityEngine.UnityAsset); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object expected = field.GetValue(fromYaml);
                    object actual = field.GetValue(read);
                    if (expected is string || expected == null || expected.GetType().IsPrimitive || expected.GetType().IsEnum)
                    {
                        Assert.Equal(expected, actual);
                    }
                    else if (expected is IEnumerable expectedItems)
                    {
                        Assert.Equal(expectedItems, (IEnumerable)actual);
                    }
                }
            }

            Assert.Equal("Burn0001", read.Guid);
            Assert.Equal("StatusEffect-Burning-Name", read.NameKey);
            Assert.Equal("7d3e0f2a9c8b4e1d6a5f4c3b2e1d0a9f", read.AssetAddressIcon);
            Assert.Equal(5, read.MaxStacks);
            Assert.True(read.IsChanneled);
            Assert.Equal(StatusEffectStatAdjustmentMode.PerStatusEffect, read.GetStatAdjustmentMode());
            Assert.Equal(new[] { "Chill0001", "Wet00001" }, read.OverwritesStatuses);

            // A second lookup gives the same loaded instance.
            Assert.True(binaryLibrary.TryGetData("Burn0001", out StatusEffectData again));
            Assert.Same(read, again);
        }
    }
}
