/*
 * Wraps a ClientConnection as a message payload and gives it a FlatBuffers table with one inline
 * struct field. Packing opens the table, writes the struct and closes it, while unpacking copies
 * the struct back into a new wrapper. FlatBufferContextObjStack is a context that tracks objects
 * in nesting order, so nested code can find its nearest enclosing object of a given type.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Message data whose type tag is FbClientConnectionObject; connection is the only payload.
    /// </summary>
    public class ClientConnectionObject : IFlatBufferMessageData
    {
        public ClientConnection connection;
        public ClientConnectionObject() {}
        public ClientConnectionObject(ClientConnection connection)
        {
            this.connection = connection;
        }

        public FbMessageType GetFbMessageType() { return FbMessageType.FbClientConnectionObject; }

        public struct FbClientConnectionObject : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbClientConnectionObject GetRootAsFbClientConnectionObject(ByteBuffer _bb) { return GetRootAsFbClientConnectionObject(_bb, new FbClientConnectionObject()); }
            public static FbClientConnectionObject GetRootAsFbClientConnectionObject(ByteBuffer _bb, FbClientConnectionObject obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbClientConnectionObject __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The field is a struct stored inline in the table, so it is read at table position +
            /// field offset with no indirection. Returns null when the field is absent.
            /// </summary>
            public ClientConnection.FbClientConnection? Connection
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (ClientConnection.FbClientConnection?)(new ClientConnection.FbClientConnection()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public static void StartFbClientConnectionObject(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// AddStruct records the inline struct just written, so it must be called while this
            /// table is open.
            /// </summary>
            public static void AddConnection(FlatBufferBuilder builder, Offset<ClientConnection.FbClientConnection> connectionOffset) { builder.AddStruct(0, connectionOffset.Value, 0); }
            public static Offset<FbClientConnectionObject> EndFbClientConnectionObject(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbClientConnectionObject>(o);
            }
            public ClientConnectionObject UnPack() {
                var _o = new ClientConnectionObject();
                return this.UnPackTo(_o);
            }
            public ClientConnectionObject UnPackTo(ClientConnectionObject _o) {
                // A missing connection field unpacks as default(ClientConnection).
                _o.connection = this.Connection.HasValue ? this.Connection.Value.UnPack() : default(ClientConnection);
                return _o;
            }
            public static Offset<FbClientConnectionObject> Pack(FlatBufferBuilder builder, ClientConnectionObject _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbClientConnectionObject>);
                StartFbClientConnectionObject(builder);
                // Unlike child tables, the struct is packed after StartFbClientConnectionObject,
                // since FlatBuffers writes structs inline inside the open table.
                AddConnection(builder, ClientConnection.FbClientConnection.Pack(builder, _o.connection, context));
                return EndFbClientConnectionObject(builder);
            }
        }
    }

    /// <summary>
    /// Context object holding a last-in, first-out stack of the objects currently being processed.
    /// </summary>
    public class FlatBufferContextObjStack : LansaLix.Ares.Networking.IFlatBufferContext
    {
        public IReadOnlyList<object> ObjStack { get { return objStack; } }
        /// <summary>
        /// Initial capacity 8; the list grows if nesting goes deeper.
        /// </summary>
        private List<object> objStack = new List<object>(8);

        public void Push(object obj)
        {
            objStack.Add(obj);
        }

        /// <summary>
        /// Pops only when obj is the same reference as the top entry. Otherwise it logs an error
        /// and leaves the stack unchanged, so every Push needs a matching Pop in reverse order.
        /// </summary>
        public void Pop(object obj)
        {
            if (objStack.Count > 0 && objStack[objStack.Count-1] == obj)
            {
                objStack.RemoveAt(objStack.Count-1);
            }
            else
            {
                LansaLix.Log.Error(LansaLix.LogGroups.Engine, $"FlatBufferContextObjStack: Invalid pop {objStack.Count} {obj}");
            }
        }

        /// <summary>
        /// Searches from the top of the stack down and returns the innermost object that is a T, or
        /// null if none is on the stack.
        /// </summary>
        public T FindParentObject<T>() where T : class
        {
            for (int i = objStack.Count-1; i >= 0; --i)
            {
                if (objStack[i] is T obj) return obj;
            }
            return null;
        }
    }
}
