// Stand-in for Unity Localization's tables (UnityEngine.Localization.Tables: TableReference,
// TableEntryReference, StringTable, StringTableEntry, SharedTableData): tables hold the entries
// put in them; an entry's text is returned as it is, without smart formatting.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Metadata;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference : IEquatable<TableReference>
    {
        public enum Type { Empty, Guid, Name }

        private string m_TableCollectionName;
        private Guid m_TableCollectionNameGuid;

        public Type ReferenceType { get; private set; }

        public string TableCollectionName
        {
            get { return m_TableCollectionName; }
            set { m_TableCollectionName = value; ReferenceType = string.IsNullOrEmpty(value) ? Type.Empty : Type.Name; }
        }

        public Guid TableCollectionNameGuid
        {
            get { return m_TableCollectionNameGuid; }
            set { m_TableCollectionNameGuid = value; ReferenceType = value == Guid.Empty ? Type.Empty : Type.Guid; }
        }

        public static implicit operator TableReference(string tableCollectionName)
        {
            return new TableReference { TableCollectionName = tableCollectionName };
        }

        public static implicit operator TableReference(Guid tableCollectionNameGuid)
        {
            return new TableReference { TableCollectionNameGuid = tableCollectionNameGuid };
        }

        public static implicit operator string(TableReference tableReference)
        {
            return tableReference.TableCollectionName;
        }

        public static implicit operator Guid(TableReference tableReference)
        {
            return tableReference.TableCollectionNameGuid;
        }

        internal bool Matches(SharedTableData sharedData)
        {
            if (sharedData == null)
            {
                return false;
            }
            switch (ReferenceType)
            {
                case Type.Guid: return sharedData.TableCollectionNameGuid == m_TableCollectionNameGuid;
                case Type.Name: return sharedData.TableCollectionName == m_TableCollectionName;
                default: return false;
            }
        }

        public bool Equals(TableReference other)
        {
            if (ReferenceType != other.ReferenceType) return false;
            if (ReferenceType == Type.Guid) return m_TableCollectionNameGuid == other.m_TableCollectionNameGuid;
            if (ReferenceType == Type.Name) return m_TableCollectionName == other.m_TableCollectionName;
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is TableReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ReferenceType == Type.Guid ? m_TableCollectionNameGuid.GetHashCode() : (m_TableCollectionName?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return ReferenceType == Type.Guid ? m_TableCollectionNameGuid.ToString() : m_TableCollectionName;
        }
    }

    [Serializable]
    public struct TableEntryReference : IEquatable<TableEntryReference>
    {
        public enum Type { Empty, Name, Id }

        private string m_Key;
        private long m_KeyId;

        public Type ReferenceType { get; private set; }

        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; ReferenceType = string.IsNullOrEmpty(value) ? Type.Empty : Type.Name; }
        }

        public long KeyId
        {
            get { return m_KeyId; }
            set { m_KeyId = value; ReferenceType = value == 0 ? Type.Empty : Type.Id; }
        }

        public static implicit operator TableEntryReference(string key)
        {
            return new TableEntryReference { Key = key };
        }

        public static implicit operator TableEntryReference(long keyId)
        {
            return new TableEntryReference { KeyId = keyId };
        }

        public static implicit operator string(TableEntryReference tableEntryReference)
        {
            return tableEntryReference.Key;
        }

        public static implicit operator long(TableEntryReference tableEntryReference)
        {
            return tableEntryReference.KeyId;
        }

        public bool Equals(TableEntryReference other)
        {
            if (ReferenceType != other.ReferenceType) return false;
            if (ReferenceType == Type.Name) return m_Key == other.m_Key;
            if (ReferenceType == Type.Id) return m_KeyId == other.m_KeyId;
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is TableEntryReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ReferenceType == Type.Id ? m_KeyId.GetHashCode() : (m_Key?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return ReferenceType == Type.Id ? m_KeyId.ToString() : m_Key;
        }
    }

    /// <summary>The keys of a table collection, shared by the tables of every locale.</summary>
    public class SharedTableData : ScriptableObject
    {
        [Serializable]
        public class SharedTableEntry
        {
            public long Id { get; set; }
            public string Key { get; set; }
            public MetadataCollection Metadata { get; set; } = new MetadataCollection();
        }

        private readonly List<SharedTableEntry> m_Entries = new List<SharedTableEntry>();

        public string TableCollectionName { get; set; }
        public Guid TableCollectionNameGuid { get; set; }
        public List<SharedTableEntry> Entries { get { return m_Entries; } }

        public SharedTableEntry GetEntry(long id)
        {
            return m_Entries.Find(e => e.Id == id);
        }

        public SharedTableEntry GetEntry(string key)
        {
            return m_Entries.Find(e => e.Key == key);
        }

        public string GetKey(long id)
        {
            return GetEntry(id)?.Key;
        }

        public SharedTableEntry AddKey(string key)
        {
            SharedTableEntry entry = GetEntry(key);
            if (entry == null)
            {
                // Ids here are the list size plus one, so the first key gets 1 and the second gets
                // 2. Unity's SharedTableData takes new ids from its key generator instead.
                entry = new SharedTableEntry { Id = m_Entries.Count + 1, Key = key };
                m_Entries.Add(entry);
            }
            return entry;
        }
    }

    public abstract class LocalizationTable : ScriptableObject
    {
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public SharedTableData SharedData { get; set; }

        public string TableCollectionName { get { return SharedData?.TableCollectionName; } }
    }

    public class StringTableEntry
    {
        internal StringTableEntry(StringTable table, SharedTableData.SharedTableEntry sharedEntry)
        {
            Table = table;
            SharedEntry = sharedEntry;
        }

        public StringTable Table { get; }
        public SharedTableData.SharedTableEntry SharedEntry { get; }
        public long KeyId { get { return SharedEntry.Id; } }
        public string Key { get { return SharedEntry.Key; } }
        public string Value { get; set; }
        public string LocalizedValue { get { return Value; } }

        public string GetLocalizedString()
        {
            return Value;
        }

        /// <summary>
        /// This overload and the IList one below both ignore their arguments and return Value as
        /// stored. Unity's entry uses the arguments to format the text.
        /// </summary>
        public string GetLocalizedString(params object[] args)
        {
            return Value;
        }

        public string GetLocalizedString(IList<object> args)
        {
            return Value;
        }
    }

    public class StringTable : LocalizationTable
    {
        private readonly Dictionary<long, StringTableEntry> m_Entries = new Dictionary<long, StringTableEntry>();

        public ICollection<StringTableEntry> Values { get { return m_Entries.Values; } }

        public StringTableEntry AddEntry(string key, string localized)
        {
            if (SharedData == null)
            {
                SharedData = CreateInstance<SharedTableData>();
            }
            SharedTableData.SharedTableEntry sharedEntry = SharedData.AddKey(key);
            if (!m_Entries.TryGetValue(sharedEntry.Id, out StringTableEntry entry))
            {
                entry = new StringTableEntry(this, sharedEntry);
                m_Entries.Add(sharedEntry.Id, entry);
            }
            entry.Value = localized;
            return entry;
        }

        public StringTableEntry GetEntry(string key)
        {
            SharedTableData.SharedTableEntry sharedEntry = SharedData?.GetEntry(key);
            return sharedEntry != null ? GetEntry(sharedEntry.Id) : null;
        }

        public StringTableEntry GetEntry(long keyId)
        {
            return m_Entries.TryGetValue(keyId, out StringTableEntry entry) ? entry : null;
        }

        public StringTableEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            switch (entryReference.ReferenceType)
            {
                case TableEntryReference.Type.Name: return GetEntry(entryReference.Key);
                case TableEntryReference.Type.Id: return GetEntry(entryReference.KeyId);
                default: return null;
            }
        }
    }
}
