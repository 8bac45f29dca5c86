using System;
using FlatBuffers;
using FixedPointy;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class ServerDebugTraceFix : ServerDebugTrace
    {
        Fix value = Fix.Zero;

        public ServerDebugTraceFix() : base()
        {
        } // default constructor

        public ServerDebugTraceFix(Fix value) : base()
        {
            this.value = value;
        }


        public override FbServerDebugTraceType GetFbType()
        {
            return FbServerDebugTraceType.FbServerDebugTraceFix;
        }

        public override bool IsTraceEqual(ServerDebugTrace traceB)
        {
            ServerDebugTraceFix traceObjB = traceB as ServerDebugTraceFix;
            if (traceObjB == null)
            {
                return false;
            }

            if (value != traceObjB.value)
            {
                return false;
            }


            return true;
        }

        public override string ToString()
        {
            return $"{nameof(ServerDebugTraceFix)}-{value}, {codeLocation}";
        }

        public struct FbServerDebugTraceFix : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbServerDebugTraceFix GetRootAsFbServerDebugTraceFix(ByteBuffer _bb)
            {
                return GetRootAsFbServerDebugTraceFix(_bb, new FbServerDebugTraceFix());
            }

            public static FbServerDebugTraceFix GetRootAsFbServerDebugTraceFix(ByteBuffer _bb, FbServerDebugTraceFix obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbServerDebugTraceFix __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public FixedPointy.Fix.FbFix? Value
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public string CodeLocation
            {
                get
                {
                    int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
  public Span<byte> GetCodeLocationBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetCodeLocationBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetCodeLocationArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<FbServerDebugTraceFix> CreateFbServerDebugTraceFix(FlatBufferBuilder builder,
            IFlatBufferContext context,
                FixedPointy.Fix value = default,
                StringOffset codeLocationOffset = default(StringOffset))
            {
                builder.StartTable(2);
                FbServerDebugTraceFix.AddCodeLocation(builder, codeLocationOffset);
                FbServerDebugTraceFix.AddValue(builder, FixedPointy.Fix.FbFix.Pack(builder, value, context));
                return FbServerDebugTraceFix.EndFbServerDebugTraceFix(builder);
            }

            public static void StartFbServerDebugTraceFix(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddValue(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> valueOffset) { builder.AddStruct(0, valueOffset.Value, 0); }
            public static void AddCodeLocation(FlatBufferBuilder builder, StringOffset codeLocationOffset) { builder.AddOffset(1, codeLocationOffset.Value, 0); }
            public static Offset<FbServerDebugTraceFix> EndFbServerDebugTraceFix(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbServerDebugTraceFix>(o);
            }
            public ServerDebugTraceFix UnPack()
            {
                var _o = new ServerDebugTraceFix();
                return this.UnPackTo(_o);
            }
            public ServerDebugTraceFix UnPackTo(ServerDebugTraceFix _o)
            {
                _o.value = this.Value.HasValue ? this.Value.Value.UnPack() : new FixedPointy.Fix();
                _o.codeLocation = this.CodeLocation;
                return _o;
            }
            public static Offset<FbServerDebugTraceFix> Pack(FlatBufferBuilder builder, ServerDebugTraceFix _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbServerDebugTraceFix>);
                var _codeLocation = _o.codeLocation == null ? default(StringOffset) : builder.CreateString(_o.codeLocation);
                return CreateFbServerDebugTraceFix(
                    builder,
                    context,
                  _o.value,
                  _codeLocation);
            }
        }
    }


    public sealed class ServerDebugTraceFixVec2 : ServerDebugTrace
    {
        FixVec2 pos = FixVec2.Zero;

        public ServerDebugTraceFixVec2() : base()
        {
        } // default constructor

        public ServerDebugTraceFixVec2(FixVec2 pos) : base()
        {
            this.pos = pos;
        }

        public override FbServerDebugTraceType GetFbType()
        {
            return FbServerDebugTraceType.FbServerDebugTraceFixVec2;
        }

        public override bool IsTraceEqual(ServerDebugTrace traceB)
        {
            ServerDebugTraceFixVec2 traceObjB = traceB as ServerDebugTraceFixVec2;
            if (traceObjB == null)
            {
                return false;
            }

            if (pos != traceObjB.pos)
            {
                return false;
            }


            return true;
        }

        public override string ToString()
        {
            return $"{nameof(ServerDebugTraceFixVec2)}-{pos}, {codeLocation}";
        }

        public struct FbServerDebugTraceFixVec2 : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbServerDebugTraceFixVec2 GetRootAsFbServerDebugTraceFixVec2(ByteBuffer _bb)
            {
                return GetRootAsFbServerDebugTraceFixVec2(_bb, new FbServerDebugTraceFixVec2());
            }

            public static FbServerDebugTraceFixVec2 GetRootAsFbServerDebugTraceFixVec2(ByteBuffer _bb, FbServerDebugTraceFixVec2 obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbServerDebugTraceFixVec2 __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public FixedPointy.FixVec2.FbFixVec2? Pos
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public string CodeLocation
            {
                get
                {
                    int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
  public Span<byte> GetCodeLocationBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetCodeLocationBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetCodeLocationArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<FbServerDebugTraceFixVec2> CreateFbServerDebugTraceFixVec2(FlatBufferBuilder builder,
            IFlatBufferContext context,
                FixedPointy.FixVec2 pos = default,
                StringOffset codeLocationOffset = default(StringOffset))
            {
                builder.StartTable(2);
                FbServerDebugTraceFixVec2.AddCodeLocation(builder, codeLocationOffset);
                FbServerDebugTraceFixVec2.AddPos(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, pos, context));
                return FbServerDebugTraceFixVec2.EndFbServerDebugTraceFixVec2(builder);
            }

            public static void StartFbServerDebugTraceFixVec2(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPos(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> posOffset) { builder.AddStruct(0, posOffset.Value, 0); }
            public static void AddCodeLocation(FlatBufferBuilder builder, StringOffset codeLocationOffset) { builder.AddOffset(1, codeLocationOffset.Value, 0); }
            public static Offset<FbServerDebugTraceFixVec2> EndFbServerDebugTraceFixVec2(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbServerDebugTraceFixVec2>(o);
            }
            public ServerDebugTraceFixVec2 UnPack()
            {
                var _o = new ServerDebugTraceFixVec2();
                return this.UnPackTo(_o);
            }
            public ServerDebugTraceFixVec2 UnPackTo(ServerDebugTraceFixVec2 _o)
            {
                _o.pos = this.Pos.HasValue ? this.Pos.Value.UnPack() : new FixedPointy.FixVec2();
                _o.codeLocation = this.CodeLocation;
                return _o;
            }
            public static Offset<FbServerDebugTraceFixVec2> Pack(FlatBufferBuilder builder, ServerDebugTraceFixVec2 _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbServerDebugTraceFixVec2>);
                var _codeLocation = _o.codeLocation == null ? default(StringOffset) : builder.CreateString(_o.codeLocation);
                return CreateFbServerDebugTraceFixVec2(
                    builder,
                    context,
                  _o.pos,
                  _codeLocation);
            }
        }
    }

    public sealed class ServerDebugTraceFixVec3 : ServerDebugTrace
    {
        FixVec3 pos = FixVec3.Zero;

        public ServerDebugTraceFixVec3() : base()
        {
        } // default constructor

        public ServerDebugTraceFixVec3(FixVec3 pos) : base()
        {
            this.pos = pos;
        }

        public override FbServerDebugTraceType GetFbType()
        {
            return FbServerDebugTraceType.FbServerDebugTraceFixVec3;
        }

        public override bool IsTraceEqual(ServerDebugTrace traceB)
        {
            ServerDebugTraceFixVec3 traceObjB = traceB as ServerDebugTraceFixVec3;
            if (traceObjB == null)
            {
                return false;
            }

            if (pos != traceObjB.pos)
            {
                return false;
            }


            return true;
        }

        public override string ToString()
        {
            return $"{nameof(ServerDebugTraceFixVec3)}-{pos}, {codeLocation}";
        }

        public struct FbServerDebugTraceFixVec3 : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbServerDebugTraceFixVec3 GetRootAsFbServerDebugTraceFixVec3(ByteBuffer _bb)
            {
                return GetRootAsFbServerDebugTraceFixVec3(_bb, new FbServerDebugTraceFixVec3());
            }

            public static FbServerDebugTraceFixVec3 GetRootAsFbServerDebugTraceFixVec3(ByteBuffer _bb, FbServerDebugTraceFixVec3 obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbServerDebugTraceFixVec3 __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public FixedPointy.FixVec3.FbFixVec3? Pos
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (FixedPointy.FixVec3.FbFixVec3?)(new FixedPointy.FixVec3.FbFixVec3()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public string CodeLocation
            {
                get
                {
                    int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
  public Span<byte> GetCodeLocationBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetCodeLocationBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetCodeLocationArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<FbServerDebugTraceFixVec3> CreateFbServerDebugTraceFixVec3(FlatBufferBuilder builder,
            IFlatBufferContext context,
                FixedPointy.FixVec3 pos = default,
                StringOffset codeLocationOffset = default(StringOffset))
            {
                builder.StartTable(2);
                FbServerDebugTraceFixVec3.AddCodeLocation(builder, codeLocationOffset);
                FbServerDebugTraceFixVec3.AddPos(builder, FixedPointy.FixVec3.FbFixVec3.Pack(builder, pos, context));
                return FbServerDebugTraceFixVec3.EndFbServerDebugTraceFixVec3(builder);
            }

            public static void StartFbServerDebugTraceFixVec3(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPos(FlatBufferBuilder builder, Offset<FixedPointy.FixVec3.FbFixVec3> posOffset) { builder.AddStruct(0, posOffset.Value, 0); }
            public static void AddCodeLocation(FlatBufferBuilder builder, StringOffset codeLocationOffset) { builder.AddOffset(1, codeLocationOffset.Value, 0); }
            public static Offset<FbServerDebugTraceFixVec3> EndFbServerDebugTraceFixVec3(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbServerDebugTraceFixVec3>(o);
            }
            public ServerDebugTraceFixVec3 UnPack()
            {
                var _o = new ServerDebugTraceFixVec3();
                return this.UnPackTo(_o);
            }
            public ServerDebugTraceFixVec3 UnPackTo(ServerDebugTraceFixVec3 _o)
            {
                _o.pos = this.Pos.HasValue ? this.Pos.Value.UnPack() : new FixedPointy.FixVec3();
                _o.codeLocation = this.CodeLocation;
                return _o;
            }
            public static Offset<FbServerDebugTraceFixVec3> Pack(FlatBufferBuilder builder, ServerDebugTraceFixVec3 _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbServerDebugTraceFixVec3>);
                var _codeLocation = _o.codeLocation == null ? default(StringOffset) : builder.CreateString(_o.codeLocation);
                return CreateFbServerDebugTraceFixVec3(
                    builder,
                    context,
                  _o.pos,
                  _codeLocation);
            }
        }
    }

    public sealed class ServerDebugTraceString : ServerDebugTrace
    {
        string stringValue = string.Empty;

        public ServerDebugTraceString() : base()
        {
        } // default constructor

        public ServerDebugTraceString(string stringValue) : base()
        {
            this.stringValue = stringValue;
        }

        public override FbServerDebugTraceType GetFbType()
        {
            return FbServerDebugTraceType.FbServerDebugTraceString;
        }

        public override bool IsTraceEqual(ServerDebugTrace traceB)
        {
            ServerDebugTraceString traceObjB = traceB as ServerDebugTraceString;
            if (traceObjB == null)
            {
                return false;
            }

            if (stringValue != traceObjB.stringValue)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return $"{nameof(ServerDebugTraceString)}-" + stringValue + ", " + codeLocation;
        }

        public struct FbServerDebugTraceString : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbServerDebugTraceString GetRootAsFbServerDebugTraceString(ByteBuffer _bb)
            {
                return GetRootAsFbServerDebugTraceString(_bb, new FbServerDebugTraceString());
            }

            public static FbServerDebugTraceString GetRootAsFbServerDebugTraceString(ByteBuffer _bb, FbServerDebugTraceString obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbServerDebugTraceString __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }


            public string StringValue
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
  public Span<byte> GetStringValueBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetStringValueBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetStringValueArray() { return __p.__vector_as_array<byte>(4); }

            public string CodeLocation
            {
                get
                {
                    int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
  public Span<byte> GetCodeLocationBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetCodeLocationBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetCodeLocationArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<FbServerDebugTraceString> CreateFbServerDebugTraceString(FlatBufferBuilder builder,
            IFlatBufferContext context,
                StringOffset stringValueOffset = default(StringOffset),
                StringOffset codeLocationOffset = default(StringOffset))
            {
                builder.StartTable(2);
                FbServerDebugTraceString.AddCodeLocation(builder, codeLocationOffset);
                FbServerDebugTraceString.AddStringValue(builder, stringValueOffset);
                return FbServerDebugTraceString.EndFbServerDebugTraceString(builder);
            }

            public static void StartFbServerDebugTraceString(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddStringValue(FlatBufferBuilder builder, StringOffset stringValueOffset) { builder.AddOffset(0, stringValueOffset.Value, 0); }
            public static void AddCodeLocation(FlatBufferBuilder builder, StringOffset codeLocationOffset) { builder.AddOffset(1, codeLocationOffset.Value, 0); }
            public static Offset<FbServerDebugTraceString> EndFbServerDebugTraceString(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbServerDebugTraceString>(o);
            }
            public ServerDebugTraceString UnPack()
            {
                var _o = new ServerDebugTraceString();
                return this.UnPackTo(_o);
            }
            public ServerDebugTraceString UnPackTo(ServerDebugTraceString _o)
            {
                _o.stringValue = this.StringValue;
                _o.codeLocation = this.CodeLocation;
                return _o;
            }
            public static Offset<FbServerDebugTraceString> Pack(FlatBufferBuilder builder, ServerDebugTraceString _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbServerDebugTraceString>);
                var _stringValue = _o.stringValue == null ? default(StringOffset) : builder.CreateString(_o.stringValue);
                var _codeLocation = _o.codeLocation == null ? default(StringOffset) : builder.CreateString(_o.codeLocation);
                return CreateFbServerDebugTraceString(
                    builder,
                    context,
                  _stringValue,
                  _codeLocation);
            }
        }
    }
}
