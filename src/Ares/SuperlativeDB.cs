/*
 * Keeps one SuperlativeContext per registered entity in a list, with a cache keyed by handle for
 * lookups, and exposes per-entity superlative counters through it. RegisterEntity and
 * UnregisterEntity update the list and the cache together. The counter and query methods find the
 * context by handle and pass the call on; when the handle has no context they do nothing or return
 * 0. Only the list is hashed, copied and serialized. The cache is cleared on CopyTo and UnPackTo
 * and is given InitCache, which fills it from the list.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public class SuperlativeDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<SuperlativeDB>, SuperlativeDB.IReadonly
	{
		/// <summary>
		/// Marked as not copied because its contents come from superlativeContexts and can be
		/// refilled from it through InitCache.
		/// </summary>
		[WsNotCopied]
		EntityHandleCache<SuperlativeContext> superlativeContextsCache;

		/// <summary>
		/// Holds the actual state. Its order is the order used for hashing and serialization.
		/// </summary>
		List<SuperlativeContext> superlativeContexts = new List<SuperlativeContext>();

		public SuperlativeDB() 
		{
			// The cache is handed InitCache as its fill routine, which ties it to the list without
			// copying anything.
			superlativeContextsCache = new(()=>InitCache());
		}

		/// <summary>
		/// Keys each context by GetOwnerEntityHandle, the same key that RegisterEntity and
		/// UnregisterEntity use.
		/// </summary>
		void InitCache()
		{
			foreach (var superlativeContext in superlativeContexts)
			{
				superlativeContextsCache.Add(superlativeContext.GetOwnerEntityHandle(), superlativeContext);
			}
		}

		/// <summary>
		/// The destination cache is cleared first so it does not point at contexts from the
		/// destination's old list. The cache itself is never copied.
		/// </summary>
		public SuperlativeDB CopyTo(SuperlativeDB dest)
		{
			dest.superlativeContextsCache.Clear();
			CoreUtilShared.CopyTo(superlativeContexts, dest.superlativeContexts);
			return dest;
		}

		/// <summary>
		/// Looks up through the cache only. When expectToFind is true (the default), a miss raises
		/// an assert that logs the handle. A miss returns null either way.
		/// </summary>
		SuperlativeContext FindSuperlativeContext(EntityHandle entityHandle, bool expectToFind = true)
		{
			var ret = superlativeContextsCache.Get(entityHandle);

			Log.Assert(LogGroups.Engine, ret != null || !expectToFind, entityHandle.ToString());
			return ret;
		}

		public bool GetHasEntity(EntityHandle entHandle)
		{     
			// Passes false so that a plain existence check does not raise the assert.
			return FindSuperlativeContext(entHandle, false) != null;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			// Hashes the contexts in list order, so the same contexts in a different order give a
			// different hash.
			hash.AdvanceList(superlativeContexts);
			return hash.hash;
		}

		public void RegisterEntity(EntityHandle entHandle)
		{
			// Asserts that the handle is not already registered, since a second registration would
			// leave two contexts for one handle in the list.
			Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));
			var contextData = new SuperlativeContext(entHandle);
			superlativeContexts.Add(contextData);
			// The list and cache are updated together, and the key comes from the new context's
			// GetOwnerEntityHandle, which matches what InitCache would produce.
			superlativeContextsCache.Add(contextData.GetOwnerEntityHandle(), contextData);
		}

		public void UnregisterEntity(EntityHandle entHandle)
		{
			using (new ProfilingUtils.Sample("SuperlativeDB.UnregisterEntity"))
			{
				// Passes false so that unregistering an unknown handle does nothing instead of
				// asserting.
				var contextData = FindSuperlativeContext(entHandle, false);
				if (contextData != null)
				{
					// Removing from both keeps them in step. List.Remove searches linearly through
					// all contexts.
					superlativeContexts.Remove(contextData);
					superlativeContextsCache.Remove(contextData.GetOwnerEntityHandle());
				}
			}
		}

		public void ClearSuperlativeState(EntityHandle entHandle, string superlativeGuid)
		{
			// These calls assert on an unknown handle but then skip the work through the
			// null-conditional.
			var contextData = FindSuperlativeContext(entHandle);
			contextData?.ClearSuperlativeState(superlativeGuid);
		}

		public void IncrementSuperlativeCounter(EntityHandle entHandle, string superlativeGuid, int amount)
		{
			var contextData = FindSuperlativeContext(entHandle);
			contextData?.IncrementSuperlativeCounter(superlativeGuid, amount);
		}

		public int GetSuperlativeCounter(EntityHandle entHandle, string superlativeGuid)
		{
			var contextData = FindSuperlativeContext(entHandle);
			// The ?. operator makes the result nullable, and ?? 0 turns a missing context into a
			// count of 0.
			return contextData?.GetSuperlativeCounter(superlativeGuid) ?? 0;
		}

		public void GetSuperlativesWithProgress(EntityHandle entHandle, List<string> results)
		{
			var contextData = FindSuperlativeContext(entHandle);
			// results is left untouched when the handle has no context.
			contextData?.GetSuperlativesWithProgress(results);
		}

		/// <summary>
		/// Read-only callers get only the counter query and the progress listing, not the methods
		/// that change state.
		/// </summary>
		public interface IReadonly
		{
			public int GetSuperlativeCounter(EntityHandle entHandle, string superlativeGuid);
			public void GetSuperlativesWithProgress(EntityHandle entHandle, List<string> results);
		}

		public struct FbSuperlativeDB : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;
			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static SuperlativeDB.FbSuperlativeDB GetRootAsFbSuperlativeDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbSuperlativeDB(_bb, new SuperlativeDB.FbSuperlativeDB()); }
			public static SuperlativeDB.FbSuperlativeDB GetRootAsFbSuperlativeDB(FlatBuffers.ByteBuffer _bb, SuperlativeDB.FbSuperlativeDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public SuperlativeDB.FbSuperlativeDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			public SuperlativeContext.FbSuperlativeContext? SuperlativeContexts(int j)
			{
				int o = __p.__offset(4);
				// Element j is a 4-byte offset at the vector start plus j*4, and __indirect
				// follows it to the context's table.
				return o != 0 ? (SuperlativeContext.FbSuperlativeContext?)(new SuperlativeContext.FbSuperlativeContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int SuperlativeContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
			public static FlatBuffers.Offset<SuperlativeDB.FbSuperlativeDB> CreateFbSuperlativeDB(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				FlatBuffers.VectorOffset superlativeContextsOffset = default(FlatBuffers.VectorOffset))
			{
				builder.StartTable(1);
				FbSuperlativeDB.AddSuperlativeContexts(builder, superlativeContextsOffset);
				return FbSuperlativeDB.EndFbSuperlativeDB(builder);
			}

			public static void StartFbSuperlativeDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddSuperlativeContexts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset superlativeContextsOffset) { builder.AddOffset(0, superlativeContextsOffset.Value, 0); }
			/// <summary>
			/// Offsets are added from last to first because the builder grows downward, so element
			/// 0 comes out first.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateSuperlativeContextsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SuperlativeContext.FbSuperlativeContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static FlatBuffers.VectorOffset CreateSuperlativeContextsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SuperlativeContext.FbSuperlativeContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartSuperlativeContextsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static FlatBuffers.Offset<SuperlativeDB.FbSuperlativeDB> EndFbSuperlativeDB(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<SuperlativeDB.FbSuperlativeDB>(o);
			}
			public SuperlativeDB UnPack()
			{
				var _o = new SuperlativeDB();
				return this.UnPackTo(_o);
			}
			public SuperlativeDB UnPackTo(SuperlativeDB _o)
			{
				// Replaces the target list outright and clears the cache.
				_o.superlativeContextsCache.Clear();
				_o.superlativeContexts = new List<SuperlativeContext>();
				// A missing element table becomes a null entry, so indexes match the buffer.
				for (var _j = 0; _j < this.SuperlativeContextsLength; ++_j) { _o.superlativeContexts.Add(this.SuperlativeContexts(_j).HasValue ? this.SuperlativeContexts(_j).Value.UnPack() : null); }
				return _o;
			}
			public static FlatBuffers.Offset<SuperlativeDB.FbSuperlativeDB> Pack(FlatBuffers.FlatBufferBuilder builder, SuperlativeDB _o, IFlatBufferContext context)
			{
				if (_o == null) return default(FlatBuffers.Offset<SuperlativeDB.FbSuperlativeDB>);
				var _superlativeContexts = default(FlatBuffers.VectorOffset);
				// A null list leaves the vector offset at 0, so the field is omitted and reading
				// it back gives an empty list.
				if (_o.superlativeContexts != null)
				{
					var __superlativeContexts = new FlatBuffers.Offset<SuperlativeContext.FbSuperlativeContext>[_o.superlativeContexts.Count];
					for (var _j = 0; _j < __superlativeContexts.Length; ++_j) { __superlativeContexts[_j] = SuperlativeContext.FbSuperlativeContext.Pack(builder, _o.superlativeContexts[_j], context); }
					_superlativeContexts = FbSuperlativeDB.CreateSuperlativeContextsVector(builder, context, __superlativeContexts);
				}
				return CreateFbSuperlativeDB(
					builder, context, _superlativeContexts);
			}
		}
		
	}
}
