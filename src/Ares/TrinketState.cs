/*
 * Holds a trinket's GUID and the list of class ids it is equipped to, and converts that state to
 * and from a FlatBuffers table. The list is treated as a set: the single-class constructor and
 * SetIsEquipped add an id only when it is not already present. GetIsEquipped and the list getters
 * read that list. CopyTo and GetVerifyHash cover the GUID and the list. The nested struct writes
 * the ids as a vector of strings and rebuilds a fresh list on unpack.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class TrinketState : ICopyTo<TrinketState>, TrinketState.IReadonly, IVerifyHash
	{
		private string trinketGuid = string.Empty;

		/// <summary>
		/// Class ids in insertion order; the shown mutators keep each id at most once.
		/// </summary>
		private List<string> equippedClassIds = new List<string>();

		public TrinketState()
		{
		}

		public TrinketState(string setTrinketGuid, string equippedToClass, bool isEquipped)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setTrinketGuid));
			trinketGuid = setTrinketGuid;
			// Both conditions use booleans, so the non-short-circuit & gives the same result as
			// &&. The list is new here, so the Contains check always passes.
			if (!string.IsNullOrEmpty(equippedToClass) & isEquipped && !equippedClassIds.Contains(equippedToClass))
			{
				equippedClassIds.Add(equippedToClass);
			}
		}

		public TrinketState(string setTrinketGuid, IReadOnlyCollection<string> equippedToClasses = null)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setTrinketGuid));
			trinketGuid = setTrinketGuid;
			if (equippedToClasses != null)
			{
				// Unlike SetIsEquipped, this path does no empty or duplicate check on the incoming
				// ids.
				CoreUtilShared.ShallowCopyTo(equippedToClasses, equippedClassIds);
			}
		}

		public TrinketState CopyTo(TrinketState copyTo)
		{
			copyTo.trinketGuid = trinketGuid;
			CoreUtilShared.ShallowCopyTo(equippedClassIds, copyTo.equippedClassIds);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(trinketGuid);
			// The hash covers the GUID first, then the class-id list.
			hash.AdvanceList(equippedClassIds);
			return hash.hash;
		}

		public string GetTrinketGuid()
		{
			return trinketGuid;
		}

		public bool GetIsEquipped(string classGuid)
		{
			return equippedClassIds.Contains(classGuid);
		}

		public IReadOnlyList<string> GetEquippedClassGuids()
		{
			// This is the live list, so later SetIsEquipped or ClearEquipped calls show through
			// it; the array variant below returns a separate snapshot.
			return equippedClassIds;
		}

		public string[] GetEquippedClassGuidsArray()
		{
			return equippedClassIds.ToArray();
		}

		public void SetIsEquipped(string classGuid, bool setIsEquipped)
		{
			// Null or empty ids are ignored in both directions.
			if (!string.IsNullOrEmpty(classGuid))
			{
				if (setIsEquipped)
				{
					if (!equippedClassIds.Contains(classGuid))
					{
						equippedClassIds.Add(classGuid);
					}
				}
				else
				{
					// List.Remove drops the first match and does nothing if the id is absent; with
					// no duplicates that removes the id entirely.
					equippedClassIds.Remove(classGuid);
				}
			}
		}

		public void ClearEquipped()
		{
			equippedClassIds.Clear();
		}

		public struct FbTrinketState : IFlatbufferObject
		{
			private Table __p;

			public ByteBuffer ByteBuffer
			{
				get
				{
					return __p.bb;
				}
			}

			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static FbTrinketState GetRootAsFbTrinketState(ByteBuffer _bb)
			{
				return GetRootAsFbTrinketState(_bb, default(FbTrinketState));
			}

			public static FbTrinketState GetRootAsFbTrinketState(ByteBuffer _bb, FbTrinketState obj)
			{
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				__p = new Table(_i, _bb);
			}

			public FbTrinketState __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public string TrinketGuid
			{
				get
				{
					int offset = __p.__offset(4);
					return (offset != 0) ? __p.__string(offset + __p.bb_pos) : null;
				}
			}

			public ArraySegment<byte>? GetTrinketGuidBytes()
			{
				return __p.__vector_as_arraysegment(4);
			}

			public byte[] GetTrinketGuidArray()
			{
				return __p.__vector_as_array<byte>(4);
			}

			public string EquippedClassIds(int j)
			{
				int offset = __p.__offset(6);
				// Each vector entry is a 4-byte offset to a string, so entry j is read at j * 4. j
				// must be below EquippedClassIdsLength.
				return (offset != 0) ? __p.__string(__p.__vector(offset) + j * 4) : null;
			}

			public int EquippedClassIdsLength
			{
				get
				{
					int offset = __p.__offset(6);
					// An absent vector reads as length 0, so a null list packs and unpacks as an
					// empty list.
					return (offset != 0) ? __p.__vector_len(offset) : 0;
				}
			}

			public static Offset<FbTrinketState> CreateFbTrinketState(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset trinketGuidOffset = default(StringOffset), VectorOffset equippedClassIdsOffset = default(VectorOffset))
			{
				builder.StartTable(2);
				AddEquippedClassIds(builder, equippedClassIdsOffset);
				AddTrinketGuid(builder, trinketGuidOffset);
				return EndFbTrinketState(builder);
			}

			public static void StartFbTrinketState(FlatBufferBuilder builder)
			{
				builder.StartTable(2);
			}

			public static void AddTrinketGuid(FlatBufferBuilder builder, StringOffset trinketGuidOffset)
			{
				builder.AddOffset(0, trinketGuidOffset.Value, 0);
			}

			public static void AddEquippedClassIds(FlatBufferBuilder builder, VectorOffset equippedClassIdsOffset)
			{
				builder.AddOffset(1, equippedClassIdsOffset.Value, 0);
			}

			public static VectorOffset CreateEquippedClassIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
			{
				// The builder writes back to front, so adding from the last entry to the first
				// keeps the stored order equal to data's order.
				builder.StartVector(4, data.Length, 4);
				for (int i = data.Length - 1; i >= 0; i--)
				{
					builder.AddOffset(data[i].Value);
				}
				return builder.EndVector();
			}

			public static VectorOffset CreateEquippedClassIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
			{
				builder.StartVector(4, data.Length, 4);
				// Adds the whole offset array in one call instead of looping.
				builder.Add(data);
				return builder.EndVector();
			}

			public static void StartEquippedClassIdsVector(FlatBufferBuilder builder, int numElems)
			{
				builder.StartVector(4, numElems, 4);
			}

			public static Offset<FbTrinketState> EndFbTrinketState(FlatBufferBuilder builder)
			{
				int offset = builder.EndTable();
				return new Offset<FbTrinketState>(offset);
			}

			public TrinketState UnPack()
			{
				TrinketState trinketState = new TrinketState();
				return UnPackTo(trinketState);
			}

			public TrinketState UnPackTo(TrinketState _o)
			{
				_o.trinketGuid = TrinketGuid;
				// A fresh list replaces the target's, so its old ids are dropped and the buffer's
				// ids are never merged into them.
				_o.equippedClassIds = new List<string>();
				int equippedClassIdsLength = EquippedClassIdsLength;
				for (int i = 0; i < equippedClassIdsLength; i++)
				{
					_o.equippedClassIds.Add(EquippedClassIds(i));
				}
				return _o;
			}

			public static Offset<FbTrinketState> Pack(FlatBufferBuilder builder, TrinketState _o, IFlatBufferContext context)
			{
				if (_o == null)
				{
					return default(Offset<FbTrinketState>);
				}
				StringOffset trinketGuidOffset = (_o.trinketGuid == null) ? default(StringOffset) : builder.CreateString(_o.trinketGuid);
				VectorOffset equippedClassIdsOffset = default(VectorOffset);
				if (_o.equippedClassIds != null)
				{
					int count = _o.equippedClassIds.Count;
					// All strings are created before CreateFbTrinketState starts the table,
					// because FlatBuffers cannot build another object while a table is open.
					StringOffset[] equippedClassIdOffsets = new StringOffset[count];
					for (int i = 0; i < count; i++)
					{
						equippedClassIdOffsets[i] = builder.CreateString(_o.equippedClassIds[i]);
					}
					equippedClassIdsOffset = CreateEquippedClassIdsVector(builder, context, equippedClassIdOffsets);
				}
				return CreateFbTrinketState(builder, context, trinketGuidOffset, equippedClassIdsOffset);
			}
		}

		public interface IReadonly : IVerifyHash
		{
			string GetTrinketGuid();

			bool GetIsEquipped(string classGuid);

			IReadOnlyList<string> GetEquippedClassGuids();

			string[] GetEquippedClassGuidsArray();
		}
	}
}
