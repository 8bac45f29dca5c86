// Stand-in for xNode's NodePort: one input or output of a Node, with the connections to other nodes' ports.
// Serialized fields use xNode's names (_fieldName, _node, connections, ...) so that loaded graph data fills them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    [Serializable]
    public class NodePort
    {
        public enum IO
        {
            Input,
            Output
        }

        [SerializeField] private string _fieldName;
        [SerializeField] private Node _node;
        [SerializeField] private string _typeQualifiedName;
        [SerializeField] private List<PortConnection> connections = new List<PortConnection>();
        [SerializeField] private IO _direction;
        [SerializeField] private Node.ConnectionType _connectionType;
        [SerializeField] private Node.TypeConstraint _typeConstraint;
        [SerializeField] private bool _dynamic;

        [NonSerialized] private Type valueType;

        public NodePort()
        {
        }

        /// <summary>A static port, for a field marked [Input] or [Output].</summary>
        public NodePort(System.Reflection.FieldInfo fieldInfo)
        {
            _fieldName = fieldInfo.Name;
            ValueType = fieldInfo.FieldType;
            _dynamic = false;
            foreach (object attr in fieldInfo.GetCustomAttributes(false))
            {
                if (attr is Node.InputAttribute input)
                {
                    _direction = IO.Input;
                    _connectionType = input.connectionType;
                    _typeConstraint = input.typeConstraint;
                }
                else if (attr is Node.OutputAttribute output)
                {
                    _direction = IO.Output;
                    _connectionType = output.connectionType;
                    _typeConstraint = output.typeConstraint;
                }
            }
        }

        /// <summary>A copy of a static port definition, bound to a node.</summary>
        public NodePort(NodePort nodePort, Node node)
        {
            _fieldName = nodePort._fieldName;
            ValueType = nodePort.valueType;
            _direction = nodePort.direction;
            _dynamic = nodePort._dynamic;
            _connectionType = nodePort._connectionType;
            _typeConstraint = nodePort._typeConstraint;
            _node = node;
        }

        /// <summary>A dynamic port.</summary>
        public NodePort(string fieldName, Type type, IO direction, Node.ConnectionType connectionType,
            Node.TypeConstraint typeConstraint, Node node)
        {
            _fieldName = fieldName;
            ValueType = type;
            _direction = direction;
            _node = node;
            _dynamic = true;
            _connectionType = connectionType;
            _typeConstraint = typeConstraint;
        }

        public int ConnectionCount { get { return connections.Count; } }

        /// <summary>The port at the other end of the first connection, or null.</summary>
        public NodePort Connection
        {
            get
            {
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i] != null)
                        return connections[i].Port;
                }
                return null;
            }
        }

        public IO direction
        {
            get { return _direction; }
            internal set { _direction = value; }
        }

        public Node.ConnectionType connectionType
        {
            get { return _connectionType; }
            internal set { _connectionType = value; }
        }

        public Node.TypeConstraint typeConstraint
        {
            get { return _typeConstraint; }
            internal set { _typeConstraint = value; }
        }

        public bool IsConnected { get { return connections.Count != 0; } }
        public bool IsInput { get { return direction == IO.Input; } }
        public bool IsOutput { get { return direction == IO.Output; } }

        public string fieldName { get { return _fieldName; } }
        public Node node { get { return _node; } }
        public bool IsDynamic { get { return _dynamic; } }
        public bool IsStatic { get { return !_dynamic; } }

        public Type ValueType
        {
            get
            {
                if (valueType == null && !string.IsNullOrEmpty(_typeQualifiedName))
                    valueType = Type.GetType(_typeQualifiedName, false);
                return valueType;
            }
            set
            {
                if (valueType == value)
                    return;
                valueType = value;
                if (value != null)
                    _typeQualifiedName = value.AssemblyQualifiedName;
            }
        }

        /// <summary>Rebinds a loaded port to its node and to its field's definition (static ports).</summary>
        internal void Redefine(NodePort definition, Node node)
        {
            _node = node;
            ValueType = definition.ValueType;
            _direction = definition._direction;
            _connectionType = definition._connectionType;
            _typeConstraint = definition._typeConstraint;
        }

        /// <summary>Drops connections whose other end is gone.</summary>
        public void VerifyConnections()
        {
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                if (connections[i].node != null &&
                    !string.IsNullOrEmpty(connections[i].fieldName) &&
                    connections[i].node.GetPort(connections[i].fieldName) != null)
                    continue;
                connections.RemoveAt(i);
            }
        }

        /// <summary>The value of an output port, asked of its node.</summary>
        public object GetOutputValue()
        {
            if (direction == IO.Input)
                return null;
            return node.GetValue(this);
        }

        /// <summary>The value of the first connected output.</summary>
        public object GetInputValue()
        {
            NodePort connectedPort = Connection;
            if (connectedPort == null)
                return null;
            return connectedPort.GetOutputValue();
        }

        public object[] GetInputValues()
        {
            object[] objs = new object[ConnectionCount];
            for (int i = 0; i < ConnectionCount; i++)
            {
                NodePort connectedPort = connections[i].Port;
                if (connectedPort == null)
                {
                    connections.RemoveAt(i);
                    i--;
                    continue;
                }
                objs[i] = connectedPort.GetOutputValue();
            }
            return objs;
        }

        public T GetInputValue<T>()
        {
            object obj = GetInputValue();
            return obj is T ? (T)obj : default(T);
        }

        public T[] GetInputValues<T>()
        {
            object[] objs = GetInputValues();
            T[] ts = new T[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i] is T)
                    ts[i] = (T)objs[i];
            }
            return ts;
        }

        public bool TryGetInputValue<T>(out T value)
        {
            object obj = GetInputValue();
            if (obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>Connects to a port of another node (the pair is recorded on both ports).</summary>
        public void Connect(NodePort port)
        {
            if (connections == null)
                connections = new List<PortConnection>();
            // xNode logs a warning and returns for a null port, for the port itself and for two
            // ports of the same direction. This stub throws ArgumentNullException or
            // ArgumentException in those cases, so a caller that relies on the silent return fails
            // here.
            if (port == null)
                throw new ArgumentNullException("port", "Cannot connect to null port");
            if (port == this)
                throw new ArgumentException("Cannot connect port to self.");
            if (IsConnectedTo(port))
                return;
            if (direction == port.direction)
                throw new ArgumentException("Cannot connect two " + (direction == IO.Input ? "input" : "output") + " connections");
            if (port.connectionType == Node.ConnectionType.Override && port.ConnectionCount != 0)
                port.ClearConnections();
            if (connectionType == Node.ConnectionType.Override && ConnectionCount != 0)
                ClearConnections();
            connections.Add(new PortConnection(port));
            if (port.connections == null)
                port.connections = new List<PortConnection>();
            if (!port.IsConnectedTo(this))
                port.connections.Add(new PortConnection(this));
            node.OnCreateConnection(this, port);
            port.node.OnCreateConnection(this, port);
        }

        public List<NodePort> GetConnections()
        {
            List<NodePort> result = new List<NodePort>();
            for (int i = 0; i < connections.Count; i++)
            {
                NodePort port = GetConnection(i);
                if (port != null)
                    result.Add(port);
            }
            return result;
        }

        /// <summary>The port at the other end of connection i, or null when that node lacks the port.</summary>
        public NodePort GetConnection(int i)
        {
            PortConnection connection = connections[i];
            if (connection.node == null || string.IsNullOrEmpty(connection.fieldName))
                return null;
            NodePort port = connection.node.GetPort(connection.fieldName);
            if (port == null)
            {
                connections.RemoveAt(i);
                return null;
            }
            return port;
        }

        public int GetConnectionIndex(NodePort port)
        {
            for (int i = 0; i < ConnectionCount; i++)
            {
                if (connections[i].Port == port)
                    return i;
            }
            return -1;
        }

        public bool IsConnectedTo(NodePort port)
        {
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].Port == port)
                    return true;
            }
            return false;
        }

        public void Disconnect(NodePort port)
        {
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                if (connections[i].Port == port)
                    connections.RemoveAt(i);
            }
            if (port != null)
            {
                for (int i = 0; i < port.connections.Count; i++)
                {
                    if (port.connections[i].Port == this)
                        port.connections.RemoveAt(i);
                }
            }
            node.OnRemoveConnection(this);
            if (port != null)
                port.node.OnRemoveConnection(port);
        }

        public void Disconnect(int i)
        {
            NodePort otherPort = connections[i].Port;
            if (otherPort != null)
                otherPort.connections.RemoveAll(it => it.Port == this);
            connections.RemoveAt(i);
            node.OnRemoveConnection(this);
            if (otherPort != null)
                otherPort.node.OnRemoveConnection(otherPort);
        }

        public void ClearConnections()
        {
            // xNode hands every first connection to Disconnect, even one whose port no longer
            // resolves, so the node's OnRemoveConnection still runs for it. This stub removes such
            // an entry without any callback.
            while (connections.Count > 0)
            {
                NodePort otherPort = connections[0].Port;
                if (otherPort != null)
                {
                    Disconnect(otherPort);
                }
                else
                {
                    connections.RemoveAt(0);
                }
            }
        }

        /// <summary>One connection as stored: the other node and the name of its port.</summary>
        [Serializable]
        private class PortConnection
        {
            /// <summary>
            /// xNode's PortConnection also serializes a list of reroute points. This stub has only
            /// the node and the field name, so it has no field to hold reroute points from loaded
            /// data.
            /// </summary>
            [SerializeField] public string fieldName;
            [SerializeField] public Node node;

            [NonSerialized] private NodePort port;

            public PortConnection()
            {
            }

            public PortConnection(NodePort port)
            {
                this.port = port;
                node = port.node;
                fieldName = port.fieldName;
            }

            public NodePort Port
            {
                get { return port != null ? port : port = GetPort(); }
            }

            private NodePort GetPort()
            {
                if (node == null || string.IsNullOrEmpty(fieldName))
                    return null;
                return node.GetPort(fieldName);
            }
        }
    }
}
