/*
 * A world command that removes a unit, holding the unit's entity handle and a flag saying whether
 * to evaluate the combat zone turn end. Resolving it first clears status effects the entity
 * applied, then removes the unit itself. The nested FlatBuffers struct stores the same two fields
 * as a two-slot table: Pack builds a table from the class, and UnPack rebuilds the class from it.
 * Clients may not send this command.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares
{
	public class WorldCommandRemoveUnit : WorldCommand
	{
		public struct FbWorldCommandRemoveUnit : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static WorldCommandRemoveUnit.FbWorldCommandRemoveUnit GetRootAsFbWorldCommandRemoveUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandRemoveUnit(_bb, new WorldCommandRemoveUnit.FbWorldCommandRemoveUnit()); }
			/// <summary>
			/// The buffer starts with an int offset to the root table, so the table position is
			/// that value plus the current buffer position.
			/// </summary>
			public static WorldCommandRemoveUnit.FbWorldCommandRemoveUnit GetRootAsFbWorldCommandRemoveUnit(ByteBuffer _bb, WorldCommandRemoveUnit.FbWorldCommandRemoveUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public WorldCommandRemoveUnit.FbWorldCommandRemoveUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle
			{
				get
				{
					// Vtable slot 4 is the first field. The handle is a struct stored inline, so
					// it is read at bb_pos plus the field offset. An offset of 0 means the field
					// was not written, and null is returned.
					int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public bool EvaluateCombatZoneTurnEnd
			{
				get
				{
					// A missing field reads as false, which matches the default of false passed to
					// AddBool below. A false flag may therefore never be written at all.
					int o = __p.__offset(6); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false;
				}
			}

			public static Offset<WorldCommandRemoveUnit.FbWorldCommandRemoveUnit> CreateFbWorldCommandRemoveUnit(FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(global::LansaLix.Ares.EntityHandle),
				bool evaluateCombatZoneTurnEnd = false)
			{
				builder.StartTable(2);
				// FlatBuffers structs must be written inline while their table is open, so the
				// handle is packed here, between StartTable and EndTable, rather than beforehand.
				WorldCommandRemoveUnit.FbWorldCommandRemoveUnit.AddEntityHandle(builder, global::LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				WorldCommandRemoveUnit.FbWorldCommandRemoveUnit.AddEvaluateCombatZoneTurnEnd(builder, evaluateCombatZoneTurnEnd);
				return WorldCommandRemoveUnit.FbWorldCommandRemoveUnit.EndFbWorldCommandRemoveUnit(builder);
			}

			public static void StartFbWorldCommandRemoveUnit(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<global::LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddEvaluateCombatZoneTurnEnd(FlatBufferBuilder builder, bool evaluateCombatZoneTurnEnd) { builder.AddBool(1, evaluateCombatZoneTurnEnd, false); }
			public static Offset<WorldCommandRemoveUnit.FbWorldCommandRemoveUnit> EndFbWorldCommandRemoveUnit(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<WorldCommandRemoveUnit.FbWorldCommandRemoveUnit>(o);
			}
			public WorldCommandRemoveUnit UnPack()
			{
				var _o = new WorldCommandRemoveUnit();
				this.UnPackTo(_o);
				return _o;
			}
			public WorldCommandRemoveUnit UnPackTo(WorldCommandRemoveUnit _o)
			{
				// When the buffer has no handle, the field gets a newly constructed EntityHandle
				// instead of keeping the InvalidEntity set by the field initializer.
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new global::LansaLix.Ares.EntityHandle();
				_o.evaluateCombatZoneTurnEnd = this.EvaluateCombatZoneTurnEnd;
				return _o;
			}

			public static Offset<WorldCommandRemoveUnit.FbWorldCommandRemoveUnit> Pack(FlatBufferBuilder builder, WorldCommandRemoveUnit _o, IFlatBufferContext context)
			{
				// A null command packs to the default offset, 0, and no table is written.
				if (_o == null) { return default(Offset<WorldCommandRemoveUnit.FbWorldCommandRemoveUnit>); }
				return CreateFbWorldCommandRemoveUnit(
				  builder,
				  context,
				  _o.entityHandle,
				  _o.evaluateCombatZoneTurnEnd);
			}
		}

		/// <summary>
		/// Keeps InvalidEntity until the two-argument constructor or UnPackTo assigns a handle.
		/// </summary>
		EntityHandle entityHandle = EntityHandle.InvalidEntity;
		bool evaluateCombatZoneTurnEnd;

		/// <summary>
		/// Used by UnPack, which fills the fields afterwards through UnPackTo, so it skips the
		/// validity assertion.
		/// </summary>
		public WorldCommandRemoveUnit() : base()
		{
		}
		public WorldCommandRemoveUnit(EntityHandle setEntHandle, bool setEvaluateCombatZoneTurnEnd) : base()
		{
			// Only this constructor checks that the handle is valid.
			Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");

			entityHandle = setEntHandle;
			evaluateCombatZoneTurnEnd = setEvaluateCombatZoneTurnEnd;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandRemoveUnit;
		}

		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// Remove effects applied by the entity
			StatusEffectHelper.RemoveALlStatusEffectsAppliedByPlayer(entityHandle, assetLibrary, worldEngine, worldState, worldStateChanges);

			// Remove the unit
			SpawnUnitHelper.RemoveUnit(entityHandle, evaluateCombatZoneTurnEnd, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			// For example, this gives "WorldCommandRemoveUnit-entityHandle:<handle
			// text>-evaluateCombatZoneTurnEnd:True", where the handle text comes from
			// EntityHandle's own ToString.
			return string.Format("{0}-entityHandle:{1}-evaluateCombatZoneTurnEnd:{2}",
				GetType().Name, entityHandle, evaluateCombatZoneTurnEnd);
		}
	}
}
