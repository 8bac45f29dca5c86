/*
 * Holds a single entity's resource counts, of which only mana points are stored, plus the handle
 * of the entity they belong to. Reads of any other resource type return zero and writes to it are
 * ignored. Negative writes are asserted on and clamped to zero. A nested FlatBuffers struct packs
 * and unpacks both fields.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class UnitResourceState : IVerifyHash, ICopyTo<UnitResourceState>
	{
		public EntityHandle GetEntityHandle()
		{
			return this.entityHandle;
		}

		/// <summary>
		/// Leaves the handle as InvalidEntity and mana at 0. UnPack fills the fields in afterwards.
		/// </summary>
		public UnitResourceState()
		{
		}

		public UnitResourceState(EntityHandle setEntHandle, int setManaPoints)
		{
			this.entityHandle = setEntHandle;
			this.manaPoints = setManaPoints;
		}

		public UnitResourceState CopyTo(UnitResourceState copyTo)
		{
			copyTo.entityHandle = this.entityHandle;
			copyTo.manaPoints = this.manaPoints;
			return copyTo;
		}

		/// <summary>
		/// The handle is hashed before the mana count, so this order must stay the same on every
		/// machine that compares hashes.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(this.entityHandle, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\UnitResourceDB.cs", 32);
			hash.Advance(this.manaPoints, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\UnitResourceDB.cs", 33);
			return hash.hash;
		}

		public int GetResourceCount(ResourceType resourceType)
		{
			// Only ManaPoints has storage, so every other resource type reads as 0.
			if (resourceType != ResourceType.ManaPoints)
			{
				return 0;
			}
			return this.manaPoints;
		}

		/// <summary>
		/// Returns the same value as GetResourceCount: the raw mana count for ManaPoints and 0
		/// otherwise.
		/// </summary>
		public int GetResourceCountAdjustedForReservations(ResourceType resourceType)
		{
			if (resourceType != ResourceType.ManaPoints)
			{
				return 0;
			}
			return this.manaPoints;
		}

		public void SetResourceCount(ResourceType resourceType, int count)
		{
			Log.Assert(LogGroups.Gameplay, count >= 0, string.Format("Resource count negative: {0} {1} {2}", this.entityHandle, resourceType, count), LogOptions.None, "SetResourceCount", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\UnitResourceDB.cs", 61);
			// The clamp runs after the assertion, so -3 is logged and then stored as 0.
			count = Math.Max(0, count);
			if (resourceType == ResourceType.ManaPoints)
			{
				this.manaPoints = count;
			}
		}

		private EntityHandle entityHandle = EntityHandle.InvalidEntity;

		private int manaPoints;

		public struct FbUnitResourceState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static UnitResourceState.FbUnitResourceState GetRootAsFbUnitResourceState(ByteBuffer _bb) { return GetRootAsFbUnitResourceState(_bb, new UnitResourceState.FbUnitResourceState()); }
			public static UnitResourceState.FbUnitResourceState GetRootAsFbUnitResourceState(ByteBuffer _bb, UnitResourceState.FbUnitResourceState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public UnitResourceState.FbUnitResourceState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// The entity handle is an inline struct, so it is read at its slot offset directly,
			/// with no indirection. An absent field gives null.
			/// </summary>
			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			/// <summary>
			/// A missing field reads as 0, which matches AddInt omitting the value when it equals
			/// the default 0.
			/// </summary>
			public int ManaPoints { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public static Offset<UnitResourceState.FbUnitResourceState> CreateFbUnitResourceState(FlatBufferBuilder builder, IFlatBufferContext context,
			   EntityHandle entityHandle = default(EntityHandle),
			   int manaPoints = 0)
			{
				builder.StartTable(2);
				UnitResourceState.FbUnitResourceState.AddManaPoints(builder, manaPoints);
				// The handle struct is written while the table is open, since FlatBuffers structs
				// are stored inline in their table.
				UnitResourceState.FbUnitResourceState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return UnitResourceState.FbUnitResourceState.EndFbUnitResourceState(builder);
			}

			public static void StartFbUnitResourceState(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddManaPoints(FlatBufferBuilder builder, int manaPoints) { builder.AddInt(1, manaPoints, 0); }
			public static Offset<UnitResourceState.FbUnitResourceState> EndFbUnitResourceState(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<UnitResourceState.FbUnitResourceState>(o);
			}

			public UnitResourceState UnPack()
			{
				var _o = new UnitResourceState();
				return this.UnPackTo(_o);
			}

			public UnitResourceState UnPackTo(UnitResourceState _o)
			{
				// A missing handle becomes default(EntityHandle), not the InvalidEntity that the
				// field initializer uses.
				_o.entityHandle = ((this.EntityHandle != null) ? this.EntityHandle.Value.UnPack() : default(EntityHandle));
				_o.manaPoints = this.ManaPoints;
				return _o;
			}

			public static Offset<UnitResourceState.FbUnitResourceState> Pack(FlatBufferBuilder builder, UnitResourceState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<UnitResourceState.FbUnitResourceState>);
				return CreateFbUnitResourceState(
				  builder, context,
				  _o.entityHandle,
				  _o.manaPoints);
			}
		}
	}
}
