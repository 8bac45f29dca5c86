/*
 * Holds one cosmetic item's GUID and where it is attached, and converts that state to and from a
 * FlatBuffers table. The item's own slot type picks one of two ways to record attachment: slot
 * types saved per class use a bitmask of character classes, and all other slot types use a single
 * attached slot shared by all classes. The getters and SetAttachedSlot branch the same way on that
 * choice. CopyTo and GetVerifyHash cover all four fields. The nested struct packs and unpacks
 * them, and IReadonly exposes only the queries.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class CosmeticState : IVerifyHash, ICopyTo<CosmeticState>, CosmeticState.IReadonly
	{
		/// <summary>
		/// The item's own slot type. CosmeticSlotTypeHelper.IsSavedPerClass on this value decides
		/// whether attachedSlot or attachedForClasses holds the attachment.
		/// </summary>
		private CosmeticSlotType cosmeticSlot;

		/// <summary>
		/// Used only when cosmeticSlot is not saved per class; None means unattached.
		/// </summary>
		private CosmeticSlotType attachedSlot;

		/// <summary>
		/// One bit per character class from CharacterClassTypeHelper.ToFlag; used only when
		/// cosmeticSlot is saved per class.
		/// </summary>
		private ushort attachedForClasses;

		private string cosmeticGuid = string.Empty;

		public CosmeticState()
		{
		}

		public CosmeticState(string setCosmeticGuid, CosmeticSlotType setCosmeticSlot)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setCosmeticGuid));
			// A per-class slot must also be single-attachable, because the bitmask only records
			// yes or no per class and GetAttachedSlot then reports cosmeticSlot itself.
			Log.Assert(LogGroups.Gameplay, setCosmeticSlot == CosmeticSlotType.None || !CosmeticSlotTypeHelper.IsSavedPerClass(setCosmeticSlot) || CosmeticSlotTypeHelper.IsSingleAttachableSlot(setCosmeticSlot));
			cosmeticGuid = setCosmeticGuid;
			cosmeticSlot = setCosmeticSlot;
			attachedSlot = CosmeticSlotType.None;
			attachedForClasses = 0;
		}

		public CosmeticState(CosmeticStateInit cosmeticStateInit)
			: this(cosmeticStateInit.cosmeticGuid, cosmeticStateInit.cosmeticSlot)
		{
		}

		public CosmeticState CopyTo(CosmeticState copyTo)
		{
			copyTo.cosmeticGuid = cosmeticGuid;
			copyTo.cosmeticSlot = cosmeticSlot;
			copyTo.attachedSlot = attachedSlot;
			copyTo.attachedForClasses = attachedForClasses;
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			// Feeds guid, slot, attached slot and mask in this order, so reordering these calls
			// changes every hash.
			hash.Advance(cosmeticGuid);
			hash.Advance((int)cosmeticSlot);
			hash.Advance((int)attachedSlot);
			hash.Advance(attachedForClasses);
			return hash.hash;
		}

		public string GetCosmeticGuid()
		{
			return cosmeticGuid;
		}

		public CosmeticSlotType GetCosmeticSlot()
		{
			return cosmeticSlot;
		}

		public CosmeticSlotType GetAttachedSlotRaw()
		{
			return attachedSlot;
		}

		public ushort GetAttachedForClassesRaw()
		{
			return attachedForClasses;
		}

		public bool IsAttachedToAnyClass()
		{
			// For non-per-class slots the class mask is ignored; for per-class slots a nonzero
			// mask means at least one class has it attached.
			if (!CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticSlot))
			{
				return attachedSlot != CosmeticSlotType.None;
			}
			return attachedForClasses != 0;
		}

		public CosmeticSlotType GetAttachedSlot(CharacterClassType characterClassType)
		{
			if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticSlot))
			{
				// Example: if ToFlag gives 4 and the mask is 5 (binary 101), the bit is set and
				// cosmeticSlot is returned; with mask 1 the result is None.
				if ((attachedForClasses & CharacterClassTypeHelper.ToFlag(characterClassType)) == 0)
				{
					return CosmeticSlotType.None;
				}
				return cosmeticSlot;
			}
			// Non-per-class attachment does not depend on the class argument.
			return attachedSlot;
		}

		public void SetAttachedSlot(CharacterClassType characterClassType, CosmeticSlotType setAttachedSlot)
		{
			// An item with no slot type is only logged; no field changes.
			if (cosmeticSlot == CosmeticSlotType.None)
			{
				Log.Error(LogGroups.Gameplay, "Trying to attach non-CosmeticData " + cosmeticGuid + " to a slot");
			}
			else if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticSlot))
			{
				if (setAttachedSlot == CosmeticSlotType.None)
				{
					// Detaching clears just this class's bit: with flag 4 and mask 5 the mask
					// becomes 1, and the other classes stay attached.
					attachedForClasses &= (ushort)(~CharacterClassTypeHelper.ToFlag(characterClassType));
					return;
				}
				// The assert only logs; the bit is set even when setAttachedSlot differs from
				// cosmeticSlot.
				Log.Assert(LogGroups.Gameplay, setAttachedSlot == cosmeticSlot, setAttachedSlot.ToString());
				attachedForClasses |= CharacterClassTypeHelper.ToFlag(characterClassType);
			}
			else
			{
				// The class argument is ignored here, so attaching or detaching affects every
				// class at once.
				attachedSlot = setAttachedSlot;
			}
		}

		public struct FbCosmeticState : IFlatbufferObject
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

			public static FbCosmeticState GetRootAsFbCosmeticState(ByteBuffer _bb)
			{
				return GetRootAsFbCosmeticState(_bb, default(FbCosmeticState));
			}

			public static FbCosmeticState GetRootAsFbCosmeticState(ByteBuffer _bb, FbCosmeticState obj)
			{
				// The int at the buffer's position is the root table's offset relative to that
				// position.
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				__p = new Table(_i, _bb);
			}

			public FbCosmeticState __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public string CosmeticGuid
			{
				get
				{
					// Vtable slot 4 is field 0; an offset of 0 means the field was not written,
					// and the guid reads as null.
					int offset = __p.__offset(4);
					return (offset != 0) ? __p.__string(offset + __p.bb_pos) : null;
				}
			}

			public ArraySegment<byte>? GetCosmeticGuidBytes()
			{
				return __p.__vector_as_arraysegment(4);
			}

			public byte[] GetCosmeticGuidArray()
			{
				return __p.__vector_as_array<byte>(4);
			}

			public byte CosmeticSlot
			{
				get
				{
					int offset = __p.__offset(6);
					// An absent byte field reads as 0, matching the default Pack omits.
					return (byte)((offset != 0) ? ((uint)__p.bb.Get(offset + __p.bb_pos)) : 0u);
				}
			}

			public byte AttachedSlot
			{
				get
				{
					int offset = __p.__offset(8);
					return (byte)((offset != 0) ? ((uint)__p.bb.Get(offset + __p.bb_pos)) : 0u);
				}
			}

			public ushort AttachedForClasses
			{
				get
				{
					int offset = __p.__offset(10);
					return (ushort)((offset != 0) ? __p.bb.GetUshort(offset + __p.bb_pos) : 0);
				}
			}

			public static Offset<FbCosmeticState> CreateFbCosmeticState(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset cosmeticGuidOffset = default(StringOffset), byte cosmeticSlot = 0, byte attachedSlot = 0, ushort attachedForClasses = 0)
			{
				// Fields are added widest first (offset, ushort, then bytes), which keeps padding
				// low. Any field equal to its default 0 is left out of the table.
				builder.StartTable(4);
				AddCosmeticGuid(builder, cosmeticGuidOffset);
				AddAttachedForClasses(builder, attachedForClasses);
				AddAttachedSlot(builder, attachedSlot);
				AddCosmeticSlot(builder, cosmeticSlot);
				return EndFbCosmeticState(builder);
			}

			public static void StartFbCosmeticState(FlatBufferBuilder builder)
			{
				builder.StartTable(4);
			}

			public static void AddCosmeticGuid(FlatBufferBuilder builder, StringOffset cosmeticGuidOffset)
			{
				builder.AddOffset(0, cosmeticGuidOffset.Value, 0);
			}

			public static void AddCosmeticSlot(FlatBufferBuilder builder, byte cosmeticSlot)
			{
				builder.AddByte(1, cosmeticSlot, 0);
			}

			public static void AddAttachedSlot(FlatBufferBuilder builder, byte attachedSlot)
			{
				builder.AddByte(2, attachedSlot, 0);
			}

			public static void AddAttachedForClasses(FlatBufferBuilder builder, ushort attachedForClasses)
			{
				builder.AddUshort(3, attachedForClasses, 0);
			}

			public static Offset<FbCosmeticState> EndFbCosmeticState(FlatBufferBuilder builder)
			{
				int offset = builder.EndTable();
				return new Offset<FbCosmeticState>(offset);
			}

			public CosmeticState UnPack()
			{
				CosmeticState cosmeticState = new CosmeticState();
				return UnPackTo(cosmeticState);
			}

			public CosmeticState UnPackTo(CosmeticState _o)
			{
				_o.cosmeticGuid = CosmeticGuid;
				// The slots round-trip only if their enum values fit in a byte, since Pack
				// truncates them with a byte cast.
				_o.cosmeticSlot = (CosmeticSlotType)CosmeticSlot;
				_o.attachedSlot = (CosmeticSlotType)AttachedSlot;
				_o.attachedForClasses = AttachedForClasses;
				return _o;
			}

			public static Offset<FbCosmeticState> Pack(FlatBufferBuilder builder, CosmeticState _o, IFlatBufferContext context)
			{
				if (_o == null)
				{
					return default(Offset<FbCosmeticState>);
				}
				// A null guid stays absent in the buffer and unpacks back as null, not as the
				// empty string a new instance starts with.
				StringOffset cosmeticGuidOffset = (_o.cosmeticGuid == null) ? default(StringOffset) : builder.CreateString(_o.cosmeticGuid);
				return CreateFbCosmeticState(builder, context, cosmeticGuidOffset, (byte)_o.cosmeticSlot, (byte)_o.attachedSlot, _o.attachedForClasses);
			}
		}

		public interface IReadonly : IVerifyHash
		{
			string GetCosmeticGuid();

			CosmeticSlotType GetCosmeticSlot();

			CosmeticSlotType GetAttachedSlotRaw();

			ushort GetAttachedForClassesRaw();

			bool IsAttachedToAnyClass();

			CosmeticSlotType GetAttachedSlot(CharacterClassType characterClassType);
		}
	}
}
