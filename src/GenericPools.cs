/*
 * Keeps one object pool per type in a static dictionary and offers helpers that get and release
 * pooled instances. GetPool creates a type's GenericPool on the first request, using the caller's
 * factory if one is given. The collection and StringBuilder helpers pass factories whose release
 * callback clears the object; the collection getters then assert that the fetched object is empty
 * before optionally filling it. Overloads with an out parameter also return a
 * UsingGenericPoolObject handle whose Dispose puts the object back, so a using statement can bound
 * its lifetime. GenericPool keeps inactive objects on a stack and counts allocations to report how
 * many are in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LansaLix.Logging;
using Debug = UnityEngine.Debug;

namespace LansaLix
{
	public static class GenericPools
	{
		private static readonly Dictionary<Type, IGenericPool> _poolDict;

		static GenericPools()
		{
			_poolDict = new Dictionary<Type, IGenericPool>();
		}

		public delegate GenericPool<T> CreatePool<T>() where T : new();

		public static GenericPool<T> GetPool<T>(CreatePool<T> fnCreatePool = null) where T : new()
		{
			var type = typeof(T);
			// The factory matters only on the first call for a type. If Get<List<int>>() or
			// ReleaseList<int> runs before any GetList<int>, the pool is built without the
			// clearing callback and keeps that setup from then on.
			if(!_poolDict.TryGetValue(type, out var pool))
			{
				pool = fnCreatePool != null ? fnCreatePool() : new GenericPool<T>();
				_poolDict.Add(type, pool);
			}

			// Each entry is stored under typeof(T) as a GenericPool<T> for that same T, so this
			// cast succeeds unless a factory returned null.
			return pool as GenericPool<T>;
		}

		public static string GetReport(string filter)
		{
			var stringBuilder = new StringBuilder();
			foreach(var kvp in _poolDict)
			{
				var typeStr = kvp.Key.ToString();
				// A null or empty filter reports every pool. Otherwise the match is a
				// case-insensitive substring test on the type name, so the filter "list" keeps
				// System.Collections.Generic.List`1[System.Int32].
				if(string.IsNullOrEmpty(filter) == false && typeStr.ToLower().Contains(filter.ToLower()) == false)
				{
					continue;
				}

				var numActive = kvp.Value.GetNumActive();
				var numAlloced = kvp.Value.GetNumAlloced();
				var maxExpectedSize = kvp.Value.GetMaxExpectedSize();
				stringBuilder.AppendLine($"{typeStr} - Active ({numActive}) | Alloced ({numAlloced}) | Max Expected ({maxExpectedSize})");
			}
			return stringBuilder.ToString();
		}

		public static T Get<T>() where T : new()
		{
			return GetPool<T>().Get();
		}

		public static UsingGenericPoolObject<T> Get<T>(out T poolObject) where T : new()
		{
			return GetPool<T>().Get(out poolObject);
		}

		public static void Release<T>(T poolObject) where T : new()
		{
			GetPool<T>().Release(poolObject);
		}

		/// <summary>
		/// The Conditional attribute removes calls to this method from builds where
		/// LANSALIX_DEVELOPMENT is not defined. It logs an error when T is StringBuilder or a
		/// closed List&lt;&gt;, HashSet&lt;&gt; or Dictionary&lt;,&gt;, the types whose own getters
		/// install a clearing release callback.
		/// </summary>
		[Conditional("LANSALIX_DEVELOPMENT")]
		private static void AssertNotUsingGenericPoolGetWhenShouldBeUsingSpecializedPoolGet<T>()
		{
			var typeIsStringBuilder = typeof(T) == typeof(StringBuilder);
			var typeIsList = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>);
			var typeIsHashSet = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(HashSet<>);
			var typeIsDictionary = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Dictionary<,>);
			if(typeIsStringBuilder ||
			   typeIsList ||
			   typeIsHashSet ||
			   typeIsDictionary)
			{
				if(typeIsStringBuilder)
				{
					Log.Error(LogGroups.Engine,
						$"Must call GenericPools.GetStringBuilder(out StringBuilder sb) instead of GenericPools.Get(out StringBuilder sb). It handles init/cleanup. - {typeof(T)}");
				}
				else if(typeIsList)
				{
					Log.Error(LogGroups.Engine,
						$"Must call GenericPools.GetList(out List<T> value) instead of GenericPools.Get(out List<T> value). It handles init/cleanup. - List<{typeof(T).GetGenericArguments()[0]}>");
				}
				else if(typeIsHashSet)
				{
					Log.Error(LogGroups.Engine,
						$"Must call GenericPools.GetHashSet(out HashSet<T> value) instead of GenericPools.Get(out HashSet<T> value). It handles init/cleanup. - HashSet<{typeof(T).GetGenericArguments()[0]}>");
				}
				else if(typeIsDictionary)
				{
					Log.Error(LogGroups.Engine,
						$"Must call GenericPools.GetDictionary(out Dictionary<TKey, TValue> value) instead of GenericPools.Get(out Dictionary<TKey, TValue> value). It handles init/cleanup. - Dictionary<{typeof(T).GetGenericArguments()[0]}, {typeof(T).GetGenericArguments()[1]}>");
				}
				else
				{
					Log.Error(LogGroups.Engine,
						$"This should be a unreachable code path. Probably added error logic above, but no error logging for it? - {typeof(T)}");
				}
			}
		}

		#region List

		/// <summary>
		/// Lists are cleared when released rather than when fetched, so inactive lists hold no
		/// references to their former elements.
		/// </summary>
		private static GenericPool<List<T>> CreateListPool<T>()
		{
			return new GenericPool<List<T>>(null, delegate(List<T> list)
			{
				list.Clear();
			});
		}

		private static void InitList<T, EnumerableT>(List<T> list, EnumerableT initialElems) where EnumerableT : class, IEnumerable<T>
		{
			Log.Assert(LogGroups.Engine, list.Count == 0, $"{typeof(T).Name}");
			if(initialElems != null)
			{
				list.AddRange(initialElems);
			}
		}

		/// <summary>
		/// EnumerableT is a type parameter so that a List&lt;T&gt; argument keeps its own type. Its
		/// class constraint is what allows the null default.
		/// </summary>
		private static List<T> GetListImpl<T, EnumerableT>(EnumerableT initialElems = null) where EnumerableT : class, IEnumerable<T>
		{
			var list = GenericPools.GetPool<List<T>>(GenericPools.CreateListPool<T>).Get();
			InitList<T, EnumerableT>(list, initialElems);
			return list;
		}

		public static List<T> GetList<T>(IEnumerable<T> initialElems = null)
		{
			return GetListImpl<T, IEnumerable<T>>(initialElems);
		}
		public static List<T> GetList<T>(List<T> initialElems = null)
		{
			return GetListImpl<T, List<T>>(initialElems);
		}
		/// <summary>
		/// Without this overload, a call such as GetList&lt;int&gt;() would match both
		/// optional-parameter overloads; C# prefers the candidate that needs no default arguments.
		/// The List&lt;T&gt; type argument is arbitrary, since no elements are passed.
		/// </summary>
		public static List<T> GetList<T>()
		{
			return GetListImpl<T, List<T>>();
		}

		private static UsingGenericPoolObject<List<T>> GetListImpl<T, EnumerableT>(out List<T> list, EnumerableT initialElems = null) where EnumerableT : class, IEnumerable<T>
		{
			var handle = GenericPools.GetPool<List<T>>(GenericPools.CreateListPool<T>).Get(out list);
			InitList<T, EnumerableT>(list, initialElems);
			return handle;
		}

		public static UsingGenericPoolObject<List<T>> GetList<T>(out List<T> list, IEnumerable<T> initialElems = null)
		{
			return GetListImpl<T, IEnumerable<T>>(out list, initialElems);
		}
		public static UsingGenericPoolObject<List<T>> GetList<T>(out List<T> list, List<T> initialElems = null)
		{
			return GetListImpl<T, List<T>>(out list, initialElems);
		}
		public static UsingGenericPoolObject<List<T>> GetList<T>(out List<T> list)
		{
			return GetListImpl<T, List<T>>(out list);
		}

		/// <summary>
		/// Each list must be released once and must come from this pool. Release does not check
		/// either condition, and disposing a handle from an out overload also releases the list.
		/// </summary>
		public static void ReleaseList<T>(List<T> list)
		{
			GetPool<List<T>>().Release(list);
		}

		#endregion

        #region HashSet

        private static GenericPool<HashSet<T>> CreateHashSetPool<T>()
        {
            return new GenericPool<HashSet<T>>(null, delegate(HashSet<T> hashSet)
            {
                hashSet.Clear();
            });
        }
        
		private static void InitHashSet<T>(HashSet<T> hashSet, IEnumerable<T> initialElems)
		{
			Log.Assert(LogGroups.Engine, hashSet.Count == 0, $"{typeof(T).Name}");
			if(initialElems != null)
			{
				// UnionWith drops duplicates, so the initial elements {1, 1, 2} give a Count of 2.
				hashSet.UnionWith(initialElems);
			}
		}

		public static HashSet<T> GetHashSet<T>(IEnumerable<T> initialElems = null)
		{
			var hashSet = GenericPools.GetPool<HashSet<T>>(GenericPools.CreateHashSetPool<T>).Get();
			InitHashSet(hashSet, initialElems);
			return hashSet;
		}

		public static UsingGenericPoolObject<HashSet<T>> GetHashSet<T>(out HashSet<T> hashSet, IEnumerable<T> initialElems = null)
		{
			var handle = GenericPools.GetPool<HashSet<T>>(GenericPools.CreateHashSetPool<T>).Get(out hashSet);
			InitHashSet(hashSet, initialElems);
			return handle;
		}

		public static void ReleaseHashSet<T>(HashSet<T> hashSet)
		{
			GetPool<HashSet<T>>().Release(hashSet);
		}

		#endregion
		#region Dictionary

		private static GenericPool<Dictionary<T, U>> CreateDictionaryPool<T, U>()
		{
			return new GenericPool<Dictionary<T, U>>(null, delegate(Dictionary<T, U> dict)
			{
				dict.Clear();
			});
		}

		public static Dictionary<T, U> GetDictionary<T, U>()
		{
			return GenericPools.GetPool<Dictionary<T, U>>(GenericPools.CreateDictionaryPool<T, U>).Get();
		}

		public static UsingGenericPoolObject<Dictionary<T, U>> GetDictionary<T, U>(out Dictionary<T, U> dict)
		{
			return GenericPools.GetPool<Dictionary<T, U>>(GenericPools.CreateDictionaryPool<T, U>).Get(out dict);
		}

		public static void ReleaseDictionary<T, U>(Dictionary<T, U> dict)
		{
			GetPool<Dictionary<T, U>>().Release(dict);
		}

		#endregion
		#region Queue

		private static GenericPool<Queue<T>> CreateQueuePool<T>()
		{
			return new GenericPool<Queue<T>>(null, delegate(Queue<T> queue)
			{
				queue.Clear();
			});
		}

		private static void InitQueue<T, EnumerableT>(Queue<T> queue, EnumerableT initialElems) where EnumerableT : class, IEnumerable<T>
		{
			Log.Assert(LogGroups.Engine, queue.Count == 0, $"{typeof(T).Name}");
			if(initialElems != null)
			{
				// Elements are enqueued in enumeration order, so the first initial element is the
				// first one dequeued.
				foreach(var v in initialElems)
				{
					queue.Enqueue(v);
				}
			}
		}

		private static Queue<T> GetQueueImpl<T, EnumerableT>(EnumerableT initialElems = null) where EnumerableT : class, IEnumerable<T>
		{
			var queue = GenericPools.GetPool<Queue<T>>(GenericPools.CreateQueuePool<T>).Get();
			InitQueue<T, EnumerableT>(queue, initialElems);
			return queue;
		}

		public static Queue<T> GetQueue<T>(IEnumerable<T> initialElems = null)
		{
			return GetQueueImpl<T, IEnumerable<T>>(initialElems);
		}
		public static Queue<T> GetQueue<T>(List<T> initialElems = null)
		{
			return GetQueueImpl<T, List<T>>(initialElems);
		}
		public static Queue<T> GetQueue<T>()
		{
			return GetQueueImpl<T, List<T>>();
		}

		private static UsingGenericPoolObject<Queue<T>> GetQueueImpl<T, EnumerableT>(out Queue<T> queue, EnumerableT initialElems = null) where EnumerableT : class, IEnumerable<T>
		{
			var handle = GenericPools.GetPool<Queue<T>>(GenericPools.CreateQueuePool<T>).Get(out queue);
			InitQueue<T, EnumerableT>(queue, initialElems);
			return handle;
		}

		public static UsingGenericPoolObject<Queue<T>> GetQueue<T>(out Queue<T> queue, IEnumerable<T> initialElems = null)
		{
			return GetQueueImpl<T, IEnumerable<T>>(out queue, initialElems);
		}
		public static UsingGenericPoolObject<Queue<T>> GetQueue<T>(out Queue<T> queue, List<T> initialElems = null)
		{
			return GetQueueImpl<T, List<T>>(out queue, initialElems);
		}
		public static UsingGenericPoolObject<Queue<T>> GetQueue<T>(out Queue<T> queue)
		{
			return GetQueueImpl<T, List<T>>(out queue);
		}

		public static void ReleaseQueue<T>(Queue<T> queue)
		{
			GetPool<Queue<T>>().Release(queue);
		}

		#endregion
		#region StringBuilder

		private static GenericPool<StringBuilder> CreateStringBuilderPool()
		{
			return new GenericPool<StringBuilder>(null, delegate(StringBuilder stringBuilder)
			{
				stringBuilder.Clear();
			});
		}

		public static StringBuilder GetStringBuilder()
		{
			return GenericPools.GetPool<StringBuilder>(GenericPools.CreateStringBuilderPool).Get();
		}

		public static UsingGenericPoolObject<StringBuilder> GetStringBuilder(out StringBuilder stringBuilder)
		{
			return GenericPools.GetPool<StringBuilder>(GenericPools.CreateStringBuilderPool).Get(out stringBuilder);
		}

		#endregion
		#region BitSet

		/// <summary>
		/// Grows but never shrinks. A fresh wrapper asked for 64 bits is lengthened from 32 to 64,
		/// and a later request for 16 still gets all 64 bits, each set to false, so Length can
		/// exceed initNumBits.
		/// </summary>
		private static void InitBitArray(BitArray bitArray, int initNumBits)
		{
			if(initNumBits > bitArray.Length)
			{
				bitArray.Length = initNumBits;
			}
			bitArray.SetAll(false);
		}

		/// <summary>
		/// BitArray has no parameterless constructor, so it cannot meet GenericPool's new()
		/// constraint directly; this wrapper can, and starts its array at 32 bits.
		/// </summary>
		public sealed class BitArrayPoolWrapper
		{
			public readonly BitArray bitArray = new BitArray(32);
		}

		public static UsingGenericPoolObject<BitArrayPoolWrapper> GetBitArray(out BitArray bitArray, int initNumBits = 32)
		{
			// This pool has no callbacks, so bits are reset here, on get, rather than on release.
			var handle = GenericPools.GetPool<BitArrayPoolWrapper>().Get(out var bitArrayWrapper);
			InitBitArray(bitArrayWrapper.bitArray, initNumBits);

			bitArray = bitArrayWrapper.bitArray;
			return handle;
		}

		#endregion
	}

	public sealed class GenericPool<T> : IGenericPool where T : new()
	{
		public const int MaxExpectedSizeDefault = 50_000;

		private readonly Stack<T> _pool = new Stack<T>();

		/// <summary>
		/// Counts every object this pool has created and never decreases. GetNumActive subtracts
		/// the stacked inactive objects, so 10 created with 3 on the stack means 7 in use.
		/// </summary>
		private int _numAlloced;
		private readonly Action<T> _fnInitPoolObj;
		private readonly Action<T> _fnDeinitPoolObj;
		private int _maxExpectedSize;

		public GenericPool(Action<T> fnInitPoolObj = null, Action<T> fnDeinitPoolObj = null, int maxExpectedSize = 0)
		{
			_fnInitPoolObj = fnInitPoolObj;
			_fnDeinitPoolObj = fnDeinitPoolObj;
			_maxExpectedSize = maxExpectedSize;
		}

		public int GetNumActive()
		{
			return GetNumAlloced() - GetNumInactive();
		}

		public int GetNumInactive()
		{
			return _pool.Count;
		}

		public int GetNumAlloced()
		{
			return _numAlloced;
		}

		public int GetMaxExpectedSize()
		{
			return _maxExpectedSize;
		}

		public T Get()
		{
			T poolObject;
			if(_pool.Count > 0)
			{
				poolObject = _pool.Pop();
			}
			else
			{
				poolObject = new T();
				++_numAlloced;
			}

			// The init callback runs before the object's own OnGet hook, for reused and newly
			// created objects alike.
			_fnInitPoolObj?.Invoke(poolObject);

			(poolObject as IGenericPoolObjectOnGet)?.OnGetGenericPoolObject();

			// A limit of 0 or less, including the constructor default, is replaced here on the
			// first Get, so GetMaxExpectedSize and GetReport show 0 until then.
			if(_maxExpectedSize <= 0)
			{
				_maxExpectedSize = MaxExpectedSizeDefault;
			}
			
			// The check runs after the pop or allocation, so it counts the object being returned:
			// with the default limit, the 50,001st object in use at once is the first to be
			// logged. Types marked IGenericPoolObjectErrorWhenOverMaxExpected log an error in
			// development builds and a warning otherwise.
			if(GetNumActive() > _maxExpectedSize)
			{
				Log.LogAType(CoreUtilShared.IsDevelopmentBuild() && poolObject is IGenericPoolObjectErrorWhenOverMaxExpected ? LogType.Error : LogType.Warning,
					LogGroups.Engine, $"Max expected size exceeded when trying to get object from pool GenericPool<{CoreUtilShared.GetDebugName(typeof(T))}> MaxExpectedSize: {_maxExpectedSize}, [DDI] NumActive {GetNumActive()}, NumAllocated: {_numAlloced}", LogOptions.ReduceDuplicates);
			}
			
			return poolObject;
		}

		public UsingGenericPoolObject<T> Get(out T poolObject)
		{
			poolObject = Get();
			return new UsingGenericPoolObject<T>(this, poolObject);
		}

		public void Release(T poolObject)
		{
			// The object is pushed before its OnRelease hook and the deinit callback run. Each
			// object must be released once: a second release pushes it again, and two later Gets
			// would then return the same instance.
			_pool.Push(poolObject);

			(poolObject as IGenericPoolObjectOnRelease)?.OnReleaseGenericPoolObject();

			_fnDeinitPoolObj?.Invoke(poolObject);
		}
	}

	/// <summary>
	/// A class, so each out-style Get allocates one handle. Dispose keeps no flag, so disposing the
	/// handle twice releases the object twice.
	/// </summary>
	public sealed class UsingGenericPoolObject<T> : IDisposable where T : new()
	{
		private readonly GenericPool<T> _pool;
		private readonly T _poolObject;

		public UsingGenericPoolObject(GenericPool<T> pool, T poolObject)
		{
			_pool = pool;
			_poolObject = poolObject;
		}

		public void Dispose()
		{
			_pool.Release(_poolObject);
		}
	}
}
