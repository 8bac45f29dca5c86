/*
 * Keeps a queue of pending health orb spawns as world state, and converts it to and from
 * FlatBuffers tables. HealthOrbQueuedSpawn holds one request: a creator unit handle, a target
 * position and a combat zone handle. HealthOrbDB keeps these requests in a list that grows through
 * QueueHealthOrbSpawn until ClearQueuedHealthOrbSpawns empties it. The nested Fb structs read
 * fields straight out of a ByteBuffer, and their Pack and UnPack methods copy between the buffer
 * and the plain classes. CopyTo and GetVerifyHash let the whole state be copied and checked for
 * equality by hash.
 */
using FixedPointy;
using FlatBuffers;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public class HealthOrbQueuedSpawn : IVerifyHash, ICopyTo<HealthOrbQueuedSpawn>, HealthOrbQueuedSpawn.IReadonly
	{
		/// <summary>
		/// Reads and writes one spawn request in a FlatBuffers buffer. All three fields are structs
		/// stored inline in the table rather than referenced through offsets.
		/// </summary>
		public struct FbHealthOrbQueuedSpawn : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbHealthOrbQueuedSpawn GetRootAsFbHealthOrbQueuedSpawn(ByteBuffer _bb) { return GetRootAsFbHealthOrbQueuedSpawn(_bb, new FbHealthOrbQueuedSpawn()); }
			/// <summary>
			/// The root of the buffer is a 32-bit offset stored at Position and measured from
			/// Position, so the table starts at Position plus that value.
			/// </summary>
			public static FbHealthOrbQueuedSpawn GetRootAsFbHealthOrbQueuedSpawn(ByteBuffer _bb, FbHealthOrbQueuedSpawn obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

			public void __init(int _i, ByteBuffer _bb)
			{
				__p = new Table(_i, _bb);
			}

			public FbHealthOrbQueuedSpawn __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? CreatorUnitHandle
			{
				get
				{
					// __offset looks up vtable slot 4, which is field 0; a result of 0 means the
					// field was not written, and the getter returns null.
					int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public FixedPointy.FixVec2.FbFixVec2? TargetPos
			{
				get
				{
					int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public EntityHandle.FbEntityHandle? CombatZoneHandle
			{
				get
				{
					int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}

			/// <summary>
			/// Reserves three field slots. They must be filled in between this call and
			/// EndFbHealthOrbQueuedSpawn.
			/// </summary>
			public static void StartFbHealthOrbQueuedSpawn(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddCreatorUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> creatorUnitHandleOffset) { builder.AddStruct(0, creatorUnitHandleOffset.Value, 0); }
			public static void AddTargetPos(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> targetPosOffset) { builder.AddStruct(1, targetPosOffset.Value, 0); }
			public static void AddCombatZoneHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> combatZoneHandleOffset) { builder.AddStruct(2, combatZoneHandleOffset.Value, 0); }
			public static Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn> EndFbHealthOrbQueuedSpawn(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn>(o);
			}
			public HealthOrbQueuedSpawn UnPack()
			{
				var _o = new HealthOrbQueuedSpawn();
				return this.UnPackTo(_o);
			}
			/// <summary>
			/// Any field missing from the buffer is set to its type's default value, so an unpacked
			/// object never holds null handles.
			/// </summary>
			public HealthOrbQueuedSpawn UnPackTo(HealthOrbQueuedSpawn _o)
			{
				_o.creatorUnitHandle = this.CreatorUnitHandle.HasValue ? this.CreatorUnitHandle.Value.UnPack() : default(EntityHandle);
				_o.targetPos = this.TargetPos.HasValue ? this.TargetPos.Value.UnPack() : default(FixedPointy.FixVec2);
				_o.combatZoneHandle = this.CombatZoneHandle.HasValue ? this.CombatZoneHandle.Value.UnPack() : default(EntityHandle);
				return _o;
			}
			/// <summary>
			/// Each struct is packed right before its Add call because FlatBuffers structs have to
			/// be written inline while the table is open. The StartFbHealthOrbQueuedSpawn and
			/// EndFbHealthOrbQueuedSpawn calls must enclose all three Add calls.
			/// </summary>
			public static Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn> Pack(FlatBufferBuilder builder, HealthOrbQueuedSpawn _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn>);
				StartFbHealthOrbQueuedSpawn(builder);
				AddCreatorUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.creatorUnitHandle, context));
				AddTargetPos(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, _o.targetPos, context));
				AddCombatZoneHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.combatZoneHandle, context));
				return EndFbHealthOrbQueuedSpawn(builder);
			}
		}

		/// <summary>
		/// Only the parameterless constructor keeps InvalidEntity here. The other constructor,
		/// CopyTo and UnPackTo all overwrite it.
		/// </summary>
		private EntityHandle creatorUnitHandle = EntityHandle.InvalidEntity;
		private FixVec2 targetPos;
		private EntityHandle combatZoneHandle;
		
		public EntityHandle CreatorUnitHandle => creatorUnitHandle;
		public FixVec2 TargetPos => targetPos;
		public EntityHandle CombatZoneHandle => combatZoneHandle;
		
		public HealthOrbQueuedSpawn()
		{
		}

		public HealthOrbQueuedSpawn(EntityHandle creatorUnitHandle, FixVec2 targetPos, EntityHandle combatZoneHandle)
		{
			this.creatorUnitHandle = creatorUnitHandle;
			this.targetPos = targetPos;
			this.combatZoneHandle = combatZoneHandle;
		}

		/// <summary>
		/// Feeds the three fields into the caller's running hash in a fixed order and returns the
		/// hash value afterwards. The result therefore also depends on whatever was advanced into
		/// the hash before this call.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(creatorUnitHandle, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\HealthOrbDB.cs", 25);
			hash.Advance(targetPos, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\HealthOrbDB.cs", 26);
			hash.Advance(combatZoneHandle, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\HealthOrbDB.cs", 27);
			return hash.hash;
		}
		/// <summary>
		/// Overwrites every field of the target and returns it, so an existing instance can be
		/// reused instead of allocating a new one.
		/// </summary>
		public HealthOrbQueuedSpawn CopyTo(HealthOrbQueuedSpawn copyTo)
		{
			copyTo.creatorUnitHandle = this.creatorUnitHandle;
			copyTo.targetPos = this.targetPos;
			copyTo.combatZoneHandle = this.combatZoneHandle;
			return copyTo;
		}

		/// <summary>
		/// Gives read access to the target position and combat zone only; CreatorUnitHandle is not
		/// part of this interface.
		/// </summary>
		public interface IReadonly
		{
			FixVec2 TargetPos { get; }
			EntityHandle CombatZoneHandle { get; }
		}
	}

	public class HealthOrbDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, HealthOrbDB.IReadonly
	{
		/// <summary>
		/// Stores the queue as a vector of offsets to FbHealthOrbQueuedSpawn tables.
		/// </summary>
		public struct FbHealthOrbDB : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbHealthOrbDB GetRootAsFbHealthOrbDB(ByteBuffer _bb) { return GetRootAsFbHealthOrbDB(_bb, new FbHealthOrbDB()); }
			public static FbHealthOrbDB GetRootAsFbHealthOrbDB(ByteBuffer _bb, FbHealthOrbDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

			public void __init(int _i, ByteBuffer _bb)
			{
				__p = new Table(_i, _bb);
			}

			public FbHealthOrbDB __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn? QueuedHealthOrbSpawns(int j)
			{
				// Each vector element is a 4-byte offset, and __indirect follows it to the child
				// table. For example, j = 2 reads the offset at vector start + 8.
				int o = __p.__offset(4); return o != 0 ? (HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn?)(new HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			/// <summary>
			/// If the vector was never written, the length is 0, so unpacking yields an empty list
			/// instead of failing.
			/// </summary>
			public int QueuedHealthOrbSpawnsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

			public static Offset<HealthOrbDB.FbHealthOrbDB> CreateFbHealthOrbDB(FlatBufferBuilder builder, IFlatBufferContext context,
			   VectorOffset queuedHealthOrbSpawnsOffset = default(VectorOffset)) {
				builder.StartTable(1);
				AddQueuedHealthOrbSpawns(builder, queuedHealthOrbSpawnsOffset);
				return EndFbHealthOrbDB(builder);
			}

			public static void StartFbHealthOrbDB(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddQueuedHealthOrbSpawns(FlatBufferBuilder builder, VectorOffset queuedHealthOrbSpawnsOffset) { builder.AddOffset(0, queuedHealthOrbSpawnsOffset.Value, 0); }
			/// <summary>
			/// The builder writes from the back of the buffer toward the front, so elements are
			/// added in reverse. That way data[0] ends up as element 0 when the vector is read.
			/// </summary>
			public static VectorOffset CreateQueuedHealthOrbSpawnsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateQueuedHealthOrbSpawnsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartQueuedHealthOrbSpawnsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<HealthOrbDB.FbHealthOrbDB> EndFbHealthOrbDB(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<HealthOrbDB.FbHealthOrbDB>(o);
			}
			public HealthOrbDB UnPack()
			{
				var _o = new HealthOrbDB();
				return this.UnPackTo(_o);
			}
			public HealthOrbDB UnPackTo(HealthOrbDB _o)
			{
				// Replaces the target's list with a new one instead of clearing the old one. A
				// list handed out earlier by GetHealthOrbQueuedSpawns keeps its old contents.
				_o.queuedHealthOrbSpawns = new List<HealthOrbQueuedSpawn>();
				for (var _j = 0; _j < this.QueuedHealthOrbSpawnsLength; ++_j) { _o.queuedHealthOrbSpawns.Add(this.QueuedHealthOrbSpawns(_j).HasValue ? this.QueuedHealthOrbSpawns(_j).Value.UnPack() : null); }
				return _o;
			}
			/// <summary>
			/// Every child table is packed and the vector is finished before CreateFbHealthOrbDB
			/// opens the parent table, because FlatBuffers cannot build a table while another one
			/// is open. If the list is null, the vector offset stays 0 and the field is left out.
			/// </summary>
			public static Offset<HealthOrbDB.FbHealthOrbDB> Pack(FlatBufferBuilder builder, HealthOrbDB _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<HealthOrbDB.FbHealthOrbDB>);
				var _queuedHealthOrbSpawns = default(VectorOffset);
				if (_o.queuedHealthOrbSpawns != null) {
					var __queuedHealthOrbSpawns = new Offset<HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn>[_o.queuedHealthOrbSpawns.Count];
					for (var _j = 0; _j < __queuedHealthOrbSpawns.Length; ++_j) { __queuedHealthOrbSpawns[_j] = HealthOrbQueuedSpawn.FbHealthOrbQueuedSpawn.Pack(builder, _o.queuedHealthOrbSpawns[_j], context); }
					_queuedHealthOrbSpawns = CreateQueuedHealthOrbSpawnsVector(builder, context, __queuedHealthOrbSpawns);
				}
				return CreateFbHealthOrbDB(
					builder, context,
					_queuedHealthOrbSpawns);
			}
		}

		public interface IReadonly
		{
			IEnumerable<HealthOrbQueuedSpawn> GetHealthOrbQueuedSpawns();
		}

		/// <summary>
		/// Passes both lists to the shared helper, so the target's list object is not replaced
		/// here.
		/// </summary>
		public HealthOrbDB CopyTo(HealthOrbDB copyTo)
		{
			CoreUtilShared.CopyTo(this.queuedHealthOrbSpawns, copyTo.queuedHealthOrbSpawns);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.AdvanceList(this.queuedHealthOrbSpawns, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\HealthOrbDB.cs", 67);
			return hash.hash;
		}

		/// <summary>
		/// This system keeps no per-entity state. Registering and unregistering do nothing, and
		/// GetHasEntity reports no entity as held.
		/// </summary>
		public void RegisterEntity(EntityHandle entityHandle)
		{
		}

		public void UnregisterEntity(EntityHandle entityHandle)
		{
		}

		public bool GetHasEntity(EntityHandle entityHandle)
		{
			return false;
		}

		private List<HealthOrbQueuedSpawn> queuedHealthOrbSpawns = new List<HealthOrbQueuedSpawn>();
		/// <summary>
		/// Returns the live list, not a copy. Calling QueueHealthOrbSpawn or
		/// ClearQueuedHealthOrbSpawns while a caller is still enumerating it makes the List
		/// enumerator throw InvalidOperationException.
		/// </summary>
		public IEnumerable<HealthOrbQueuedSpawn> GetHealthOrbQueuedSpawns()
		{
			return this.queuedHealthOrbSpawns;
		}
		/// <summary>
		/// Appends to the list in call order. Duplicate requests are kept as separate entries.
		/// </summary>
		public void QueueHealthOrbSpawn(EntityHandle creatorUnitHandle, FixVec2 targetPos, EntityHandle combatZoneHandle)
		{
			this.queuedHealthOrbSpawns.Add(new HealthOrbQueuedSpawn(creatorUnitHandle, targetPos, combatZoneHandle));
		}
		public void ClearQueuedHealthOrbSpawns()
		{
			this.queuedHealthOrbSpawns.Clear();
		}
	}
}
