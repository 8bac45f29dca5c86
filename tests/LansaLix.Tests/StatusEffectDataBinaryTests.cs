/*
 * Checks StatusEffectData's binary round trip through AssetLibrary. TestAssetLibrary serves a
 * fixed two-entry manifest. Without binaries it serves the YAML text and captures the bytes the
 * serializer writes while parsing. Given binaries, it serves those. The first test loads from
 * YAML, hands the captured bytes to a second library, and compares the two loaded objects field by
 * field. It then checks the resolved references. The second test builds binary by hand with a
 * field the type lacks.
 */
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
        /// <summary>
        /// Both manifest entries use this file id. It also appears as the YAML document anchor and
        /// as the file id inside the helperData reference.
        /// </summary>
        const long MainObjectFileID = 11400000;
        /// <summary>
        /// The asset guids are the keys of the binary dictionaries and choose which YAML text is
        /// served.
        /// </summary>
        const string BurningGuid = "0b8e5ad2c43f4b0d9a6f3e1c7d2b4a91";
        const string HelperGuid = "3c9a1e7b5d2f4a6c8e0b1d3f5a7c9e2b";

        /// <summary>
        /// Values the tests check later: five max stacks, channeled, two overwritten statuses, stat
        /// adjustment mode 1, and one stat entry with value 3 whose stat reference has file id 0.
        /// helperData points at the helper asset.
        /// </summary>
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
            "  helperData: {fileID: 11400000, guid: " + HelperGuid + ", type: 2}\n" +
            "  visualizeInUILocation: 4\n" +
            "  maxStacks: 5\n" +
            "  isChanneled: 1\n" +
            "  overwritesStatuses:\n" +
            "  - Chill0001\n" +
            "  - Wet00001\n" +
            "  isEffectCountdown: 1\n" +
            "  effectCountdownCount: 3\n" +
            "  statAdjustmentMode: 1\n" +
            "  statEntries:\n" +
            "  - entryStatData: {fileID: 0}\n" +
            "    entryValue: 3\n" +
            "    sourceHasStatusEffect: {fileID: 0}\n";

        const string HelperYaml =
            "--- !u!114 &11400000\n" +
            "MonoBehaviour:\n" +
            "  m_Name: BurningHelper\n" +
            "  id: Help0001\n" +
            "  titleKey: Helper-Burning-Title\n";

        /// <summary>
        /// An asset library over a status effect and the helper it references, each served either
        /// as its YAML text (writing the binary through the serializer while parsing, as the editor
        /// library does) or as binary bytes, as the standalone client serves its bundle.
        /// </summary>
        sealed class TestAssetLibrary : AssetLibrary
        {
            /// <summary>
            /// When this is null, the library serves YAML and records binaries; otherwise it serves
            /// only these bytes.
            /// </summary>
            readonly Dictionary<string, byte[]> binaries;
            /// <summary>
            /// Dictionary.Add throws on a repeated guid, so any asset written twice by one library
            /// fails the test.
            /// </summary>
            public readonly Dictionary<string, byte[]> writtenBinaries = new Dictionary<string, byte[]>();

            public TestAssetLibrary(Dictionary<string, byte[]> setBinaries) : base(false)
            {
                binaries = setBinaries;
            }

            protected override AssetLibraryManifest CreateManifest()
            {
                var manifest = new AssetLibraryManifest();
                // The dataId is the key TryGetData looks up. It matches the id field in the YAML.
                manifest.entries.Add(Entry(BurningGuid, "StatusEffects/Burning", typeof(StatusEffectData), "Burn0001"));
                manifest.entries.Add(Entry(HelperGuid, "Helpers/BurningHelper", typeof(HelperData), "Help0001"));
                return manifest;
            }

            static AssetLibraryManifest.Entry Entry(string guid, string name, Type classType, string dataId)
            {
                return new AssetLibraryManifest.Entry
                {
                    assetID = new AssetID(MainObjectFileID, guid),
                    name = name,
                    className = classType.FullName,
                    classType = classType,
                    dataId = dataId,
                };
            }

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
            {
                if (binaries != null)
                {
                    // The indexer throws for a guid missing from the dictionary.
                    return new YamlTextResult(new MemoryStream(binaries[entry.assetID._guid]));
                }
                string yaml = entry.assetID._guid == BurningGuid ? BurningYaml : HelperYaml;
                // YAML text is served with a CRC computed over that text.
                return new YamlTextResult(yaml, CoreCRC.GenerateCRC(yaml));
            }

            protected override bool ShouldWriteBinary()
            {
                // Always true, so every asset parsed from YAML is passed to
                // WriteBinaryToCacheFile.
                return true;
            }

            protected override void WriteBinaryToCacheFile(SoBinarySerializer binarySerializer, AssetLibraryManifest.Entry entry)
            {
                // Checking for errors here fails the test at the asset whose serialization went
                // wrong.
                Assert.False(binarySerializer.HadError());
                writtenBinaries.Add(entry.assetID._guid, binarySerializer.GetSerializedBytes());
            }
        }

        /// <summary>
        /// Initialize must run before TryGetData. Each library instance is initialized once through
        /// this helper.
        /// </summary>
        static StatusEffectData LoadBurning(TestAssetLibrary assetLibrary)
        {
            assetLibrary.Initialize();
            Assert.True(assetLibrary.TryGetData("Burn0001", out StatusEffectData data));
            return data;
        }

        [Fact]
        public void StatusEffectDataWrittenWhileParsingYamlReadsBackEqualFromBinary()
        {
            var yamlLibrary = new TestAssetLibrary(null);
            StatusEffectData fromYaml = LoadBurning(yamlLibrary);

            // Loading the status effect loaded the helper it references too, and wrote both.
            Assert.Equal(2, yamlLibrary.writtenBinaries.Count);
            // The second library never sees YAML, so everything it loads comes from the captured
            // bytes.
            var binaryLibrary = new TestAssetLibrary(yamlLibrary.writtenBinaries);
            StatusEffectData read = LoadBurning(binaryLibrary);

            // A separate library produces a separate instance, so the field checks below compare
            // two independent loads.
            Assert.NotSame(fromYaml, read);
            Assert.True(read.IsLoaded);
            Assert.Equal(BurningGuid, read.GetGuid());
            Assert.Equal(MainObjectFileID, read.GetFileID());
            // Walks from StatusEffectData up to, but not including, UnityAsset. DeclaredOnly makes
            // each level contribute only its own fields. Strings, nulls, primitives and enums are
            // compared by value, and string lists by items. Other fields, such as asset references
            // and stat entries, are passed over and checked explicitly below.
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
                    else if (expected is List<string> expectedItems)
                    {
                        Assert.Equal(expectedItems, (IEnumerable)actual);
                    }
                }
            }

            Assert.Equal("Burn0001", read.Guid);
            Assert.Equal("StatusEffect-Burning-Name", read.NameKey);
            // The icon address reads back as the m_AssetGUID text from the YAML.
            Assert.Equal("7d3e0f2a9c8b4e1d6a5f4c3b2e1d0a9f", read.AssetAddressIcon);
            Assert.Equal(5, read.MaxStacks);
            Assert.True(read.IsChanneled);
            // The YAML value 1 for statAdjustmentMode reads back as PerStatusEffect.
            Assert.Equal(StatusEffectStatAdjustmentMode.PerStatusEffect, read.GetStatAdjustmentMode());
            Assert.Equal(new[] { "Chill0001", "Wet00001" }, read.OverwritesStatuses);

            // A file id of 0 reads as no reference; another asset's resolves to the library's one
            // loaded helper.
            StatEntryData statEntry = Assert.Single(read.StatEntries);
            Assert.Equal(3, statEntry.Value);
            Assert.Null(statEntry.StatData);
            // The helper was loaded from its own binary, and the reference resolves to that same
            // instance.
            Assert.True(binaryLibrary.TryGetData("Help0001", out HelperData helper));
            Assert.Same(helper, read.HelperData);
            Assert.True(helper.IsLoaded);
            Assert.Equal("Helper-Burning-Title", helper.NameKey);

            // A second lookup gives the same loaded instance.
            Assert.True(binaryLibrary.TryGetData("Burn0001", out StatusEffectData again));
            Assert.Same(read, again);
        }

        /// <summary>
        /// Binary written before a field was removed from the type still loads: the reader skips
        /// the unknown field by its recorded size and reads the fields after it.
        /// </summary>
        [Fact]
        public void BinaryFieldTheTypeNoLongerHasIsSkipped()
        {
            // Hand-built binary for StatusEffectData with a retiredStatuses field the type lacks,
            // holding a one-item string list, followed by maxStacks set to 5. The count passed to
            // each End call matches what was written: one list item and two fields.
            var serializer = new SoBinarySerializer();
            serializer.Open(1);
            serializer.SerializeObjectBegin(typeof(StatusEffectData));
            serializer.SerializeObjectFieldBegin("retiredStatuses");
            serializer.SerializeListBegin(typeof(string));
            serializer.SerializePrimitive(TypeCode.String, "Old00001");
            serializer.SerializeListEnd(1);
            serializer.SerializeObjectFieldEnd();
            serializer.SerializeObjectFieldBegin("maxStacks");
            serializer.SerializePrimitive(TypeCode.Int32, 5);
            serializer.SerializeObjectFieldEnd();
            serializer.SerializeObjectEnd(2);
            serializer.Close();
            Assert.False(serializer.HadError());

            // Only Burning's bytes are supplied, under its guid.
            var binaryLibrary = new TestAssetLibrary(new Dictionary<string, byte[]> { { BurningGuid, serializer.GetSerializedBytes() } });
            StatusEffectData read = LoadBurning(binaryLibrary);

            Assert.True(read.IsLoaded);
            // The unknown field was skipped, and maxStacks after it still reads correctly.
            Assert.Equal(5, read.MaxStacks);
        }
    }
}
