/*
 * Keeps the link from a world entity to the content asset it was made from. It can copy that link
 * into another instance, fold it into a verify hash, and convert it to and from a FlatBuffers
 * table. The nested struct writes the guid string first and then the entity handle inline.
 * UnPackTo turns missing fields back into InvalidEntity and an empty guid, the values a new
 * instance starts with.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	/// <summary>
	/// One entry of ScriptableObjectDB: a world entity and the guid of the content asset it was
	/// made from. The guid starts empty until it is set.
	/// </summary>
	public class ScriptableObjectState : IVerifyHash, ICopyTo<ScriptableObjectState>
	{
		EntityHandle entityHandle = EntityHandle.InvalidEntity;
		string scriptableObjectGuid = string.Empty;

		public ScriptableObjectState()
		{
		}

		public ScriptableObjectState(EntityHandle setEntityHandle)
		{
			entityHandle = setEntityHandle;
		}

		/// <summary>
		/// Overwrites both fields of the target and returns it. The guid string is shared rather
		/// than cloned, since strings cannot change in place.
		/// </summary>
		public ScriptableObjectState CopyTo(ScriptableObjectState copyTo)
		{
			copyTo.entityHandle = entityHandle;
			copyTo.scriptableObjectGuid = scriptableObjectGuid;
			return copyTo;
		}

		/// <summary>
		/// Feeds the handle and then the guid into the running hash and returns the value after
		/// both steps. The order is part of the result, so swapping the two calls changes every
		/// hash.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(entityHandle);
			hash.Advance(scriptableObjectGuid);
			return hash.hash;
		}

		public EntityHandle GetEntityHandle()
		{
			return entityHandle;
		}

		public string GetScriptableObjectGuid()
		{
			return scriptableObjectGuid;
		}

		public void SetScriptableObjectGuid(string setScriptableObjectGuid)
		{
			scriptableObjectGuid = setScriptableObjectGuid;
		}

		public struct FbScriptableObjectState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbScriptableObjectState GetRootAsFbScriptableObjectState(ByteBuffer _bb) { return GetRootAsFbScriptableObjectState(_bb, new FbScriptableObjectState()); }
			public static FbScriptableObjectState GetRootAsFbScriptableObjectState(ByteBuffer _bb, FbScriptableObjectState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbScriptableObjectState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// The handle is a struct stored inline in the table, so it is read at the field's own
			/// position instead of through an offset; an absent slot gives null.
			/// </summary>
			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public string ScriptableObjectGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(6); }
			public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(6); }

			public static Offset<FbScriptableObjectState> CreateFbScriptableObjectState(FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				StringOffset scriptableObjectGuidOffset = default(StringOffset))
			{
				// The string must already exist; the struct is written inline inside the table.
				builder.StartTable(2);
				AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
				// The handle is packed inline here and added right away, because the builder
				// checks that a struct is added at its current offset. That is why the guid slot,
				// which writes nothing new, goes in first.
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return EndFbScriptableObjectState(builder);
			}

			public static void StartFbScriptableObjectState(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(1, scriptableObjectGuidOffset.Value, 0); }
			public static Offset<FbScriptableObjectState> EndFbScriptableObjectState(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbScriptableObjectState>(o);
			}

			public ScriptableObjectState UnPack()
			{
				var _o = new ScriptableObjectState();
				return UnPackTo(_o);
			}
			/// <summary>
			/// A missing guid reads back as the empty string it started as.
			/// </summary>
			public ScriptableObjectState UnPackTo(ScriptableObjectState _o)
			{
				// A missing handle becomes InvalidEntity, the same value a fresh instance holds.
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : LansaLix.Ares.EntityHandle.InvalidEntity;
				_o.scriptableObjectGuid = this.ScriptableObjectGuid ?? string.Empty;
				return _o;
			}
			public static Offset<FbScriptableObjectState> Pack(FlatBufferBuilder builder, ScriptableObjectState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<FbScriptableObjectState>);
				// The guid string is written before the table opens. A null guid gives the default
				// offset and is left out, so it reads back as an empty string.
				var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
				return CreateFbScriptableObjectState(builder, context,
					_o.entityHandle,
					_scriptableObjectGuid);
			}
		}
	}
}
