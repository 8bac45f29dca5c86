/*
 * An empty command that carries no data and may be sent from the client. It converts to and from a
 * FlatBuffers table with no fields.
 */
using FlatBuffers;

namespace LansaLix.Ares
{
	public class WorldCommandNone : WorldCommand
	{
		public WorldCommandNone()
		{
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandNone;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
		}

		public struct FbWorldCommandNone : IFlatbufferObject
		{
			private Table __p;

			public ByteBuffer ByteBuffer
			{
				get { return this.__p.bb; }
			}

			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static WorldCommandNone.FbWorldCommandNone GetRootAsFbWorldCommandNone(ByteBuffer _bb)
			{
				return GetRootAsFbWorldCommandNone(_bb, default(WorldCommandNone.FbWorldCommandNone));
			}

			public static WorldCommandNone.FbWorldCommandNone GetRootAsFbWorldCommandNone(ByteBuffer _bb, WorldCommandNone.FbWorldCommandNone obj)
			{
				return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandNone.FbWorldCommandNone __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			/// <summary>
			/// Even with zero fields, the table and its vtable are still written, so the buffer has
			/// a valid root to read.
			/// </summary>
			public static void StartFbWorldCommandNone(FlatBufferBuilder builder) { builder.StartTable(0); }
			public static Offset<WorldCommandNone.FbWorldCommandNone> EndFbWorldCommandNone(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<WorldCommandNone.FbWorldCommandNone>(o);
			}
			public WorldCommandNone UnPack()
			{
				var _o = new WorldCommandNone();
				return UnPackTo(_o);
			}

			/// <summary>
			/// There are no fields to copy, so the instance is returned unchanged.
			/// </summary>
			public WorldCommandNone UnPackTo(WorldCommandNone _o)
			{
				return _o;
			}

			public static Offset<WorldCommandNone.FbWorldCommandNone> Pack(FlatBufferBuilder builder, WorldCommandNone _o, IFlatBufferContext context)
			{
				// A null command writes nothing and returns the default offset.
				if (_o == null) return default(Offset<WorldCommandNone.FbWorldCommandNone>);
				StartFbWorldCommandNone(builder);
				return EndFbWorldCommandNone(builder);
			}
		}
	}
}
