/*
 * Stores a fixed-point number as its raw int, so it can be written to JSON under the key "raw" or
 * to a four-byte FlatBuffers struct. ToFix and ToString rebuild the Fix from those bits whenever
 * they are needed.
 */
using System;
using Newtonsoft.Json;
using FlatBuffers;
using FixedPointy;
using static FixedPointy.FixedPointyExtensions;



namespace LansaLix.Ares
{
[Serializable]
public struct FixWrapper
{
	[JsonProperty("raw")]
	public int fixedRaw;

	public FixWrapper(float value)
	{
		// Only the raw bits of the converted value are kept; the float itself is not stored.
		fixedRaw = value.FloatToFix().Raw;
	}

	public FixWrapper(Fix value)
	{
		fixedRaw = value.Raw;
	}

	public Fix ToFix()
	{
		return new Fix(fixedRaw);
	}

	public override string ToString()
	{
		return ToFix().ToString();
	}

	public static readonly FixWrapper Zero = new FixWrapper(Fix.Zero);
	public static readonly FixWrapper One = new FixWrapper(Fix.One);
	public static readonly FixWrapper Half = new FixWrapper(Fix.Half);
	public static readonly FixWrapper Quarter = new FixWrapper(Fix.Quarter);
	public static readonly FixWrapper MinValue = new FixWrapper(Fix.MinValue);
	public static readonly FixWrapper MaxValue = new FixWrapper(Fix.MaxValue);
	public static readonly FixWrapper Epsilon = new FixWrapper(Fix.Epsilon);

	public struct FbFixWrapper : IFlatbufferObject
	{
		private Struct __p;
		public ByteBuffer ByteBuffer { get { return __p.bb; } }
		public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
		public FbFixWrapper __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

		
		/// <summary>
		/// Reads the int at offset 0 of the struct's position, which is the struct's only field.
		/// </summary>
		public int Raw { get { return __p.bb.GetInt(__p.bb_pos + 0); } }

		public static Offset<FbFixWrapper> CreateFbFixWrapper(FlatBufferBuilder builder, IFlatBufferContext context, int Raw)
		{
			// Aligns to four bytes and reserves room before writing the int inline.
			builder.Prep(4, 4);
			builder.PutInt(Raw);
			return new Offset<FbFixWrapper>(builder.Offset);
		}

		public FixWrapper UnPack()
		{
			var _o = new FixWrapper();
			// FixWrapper is passed by value, so UnPackTo's returned copy must be assigned back, or
			// fixedRaw stays zero.
			_o = this.UnPackTo(_o);
			return _o;
		}

		public FixWrapper UnPackTo(FixWrapper _o)
		{
			_o.fixedRaw = this.Raw;
			return _o;
		}

		public static Offset<FbFixWrapper> Pack(FlatBufferBuilder builder, FixWrapper _o, IFlatBufferContext context)
		{
			return CreateFbFixWrapper(builder, context, _o.fixedRaw);
		}
	};
}
}
