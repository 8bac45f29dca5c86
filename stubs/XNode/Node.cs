// Stand-in for xNode's Node: a node of a NodeGraph whose ports are built, by reflection, from its fields marked
// [Input]/[Output], and whose connections (kept on the ports) are walked through GetPort -> GetConnection -> node.
// Serialized fields use xNode's names (graph, ports) so that loaded graph data fills them. Nodes and graphs are assets of
// the product's loader (its LansaLix.SharedDataLoader.XNode), so this stand-in is built into the product's assembly.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    [Serializable]
    public abstract class Node : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        /// <summary>Whether a port's value is shown (and used) when it is not connected.</summary>
        public enum ShowBackingValue
        {
            Never,
            Unconnected,
            Always
        }

        public enum ConnectionType
        {
            /// <summary>Any number of connections.</summary>
            Multiple,
            /// <summary>A new connection replaces the existing one.</summary>
            Override,
        }

        public enum TypeConstraint
        {
            None,
            Inherited,
            Strict,
            InheritedInverse,
            InheritedAny,
        }

        [SerializeField] public NodeGraph graph;
        [SerializeField] private NodePortDictionary ports = new NodePortDictionary();

        [NonSerialized] private bool portsUpdated;

        protected Node()
        {
        }

        protected virtual void OnEnable()
        {
            UpdatePorts();
            Init();
        }

        /// <summary>Called when the node is enabled, after its ports are updated.</summary>
        protected virtual void Init()
        {
        }

        /// <summary>Matches the ports to the node's [Input]/[Output] fields, keeping existing ports and their connections.</summary>
        public void UpdatePorts()
        {
            if (ports == null)
                ports = new NodePortDictionary();
            ports.OnAfterDeserialize();
            NodeDataCache.UpdatePorts(this, ports);
            portsUpdated = true;
        }

        NodePortDictionary GetPortDictionary()
        {
            if (!portsUpdated)
                UpdatePorts();
            return ports;
        }

        public IEnumerable<NodePort> Ports
        {
            get { foreach (NodePort port in GetPortDictionary().Values) yield return port; }
        }

        public IEnumerable<NodePort> Outputs
        {
            get { foreach (NodePort port in Ports) if (port.IsOutput) yield return port; }
        }

        public IEnumerable<NodePort> Inputs
        {
            get { foreach (NodePort port in Ports) if (port.IsInput) yield return port; }
        }

        public IEnumerable<NodePort> DynamicPorts
        {
            get { foreach (NodePort port in Ports) if (port.IsDynamic) yield return port; }
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            if (port == null || port.direction != NodePort.IO.Output)
                return null;
            return port;
        }

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            if (port == null || port.direction != NodePort.IO.Input)
                return null;
            return port;
        }

        /// <summary>The port of the field with this name, or null.</summary>
        public NodePort GetPort(string fieldName)
        {
            if (fieldName == null)
                return null;
            NodePort port;
            if (GetPortDictionary().TryGetValue(fieldName, out port))
                return port;
            return null;
        }

        public bool HasPort(string fieldName)
        {
            return GetPortDictionary().ContainsKey(fieldName);
        }

        public NodePort AddDynamicInput(Type type, ConnectionType connectionType = ConnectionType.Multiple,
            TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
        {
            return AddDynamicPort(type, NodePort.IO.Input, connectionType, typeConstraint, fieldName);
        }

        public NodePort AddDynamicOutput(Type type, ConnectionType connectionType = ConnectionType.Multiple,
            TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
        {
            return AddDynamicPort(type, NodePort.IO.Output, connectionType, typeConstraint, fieldName);
        }

        private NodePort AddDynamicPort(Type type, NodePort.IO direction, ConnectionType connectionType,
            TypeConstraint typeConstraint, string fieldName)
        {
            if (fieldName == null)
            {
                fieldName = "dynamicInput_0";
                int i = 0;
                while (HasPort(fieldName))
                    fieldName = "dynamicInput_" + (++i);
            }
            else if (HasPort(fieldName))
            {
                throw new ArgumentException("Port '" + fieldName + "' already exists");
            }
            NodePort port = new NodePort(fieldName, type, direction, connectionType, typeConstraint, this);
            GetPortDictionary().Add(fieldName, port);
            return port;
        }

        public void RemoveDynamicPort(string fieldName)
        {
            NodePort dynamicPort = GetPort(fieldName);
            if (dynamicPort == null)
                throw new ArgumentException("port " + fieldName + " doesn't exist");
            RemoveDynamicPort(dynamicPort);
        }

        public void RemoveDynamicPort(NodePort port)
        {
            if (port == null)
                throw new ArgumentNullException("port");
            if (port.IsStatic)
                throw new ArgumentException("cannot remove static port");
            port.ClearConnections();
            GetPortDictionary().Remove(port.fieldName);
        }

        public void ClearDynamicPorts()
        {
            List<NodePort> dynamicPorts = new List<NodePort>(DynamicPorts);
            foreach (NodePort port in dynamicPorts)
                RemoveDynamicPort(port);
        }

        /// <summary>The value coming in on the named input port, or fallback when it is not connected.</summary>
        public T GetInputValue<T>(string fieldName, T fallback = default(T))
        {
            NodePort port = GetPort(fieldName);
            if (port != null && port.IsConnected)
                return port.GetInputValue<T>();
            return fallback;
        }

        public T[] GetInputValues<T>(string fieldName, params T[] fallback)
        {
            NodePort port = GetPort(fieldName);
            if (port != null && port.IsConnected)
                return port.GetInputValues<T>();
            return fallback;
        }

        /// <summary>The value of an output port; nodes with outputs override this.</summary>
        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        public virtual void OnRemoveConnection(NodePort port)
        {
        }

        public void ClearConnections()
        {
            foreach (NodePort port in Ports)
                port.ClearConnections();
        }

        public void VerifyConnections()
        {
            foreach (NodePort port in Ports)
                port.VerifyConnections();
        }

        /// <summary>Marks an input field as a port.</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public bool dynamicPortList;
            public TypeConstraint typeConstraint;

            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected,
                ConnectionType connectionType = ConnectionType.Multiple,
                TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
                this.dynamicPortList = dynamicPortList;
                this.typeConstraint = typeConstraint;
            }
        }

        /// <summary>Marks an output field as a port.</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public bool dynamicPortList;
            public TypeConstraint typeConstraint;

            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never,
                ConnectionType connectionType = ConnectionType.Multiple,
                TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
                this.dynamicPortList = dynamicPortList;
                this.typeConstraint = typeConstraint;
            }
        }

        /// <summary>The node's place in the editor's create menu.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;
            public int order;

            public CreateNodeMenuAttribute(string menuName)
            {
                this.menuName = menuName;
                order = 0;
            }

            public CreateNodeMenuAttribute(string menuName, int order)
            {
                this.menuName = menuName;
                this.order = order;
            }
        }

        /// <summary>Only one node of this type per graph.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class DisallowMultipleNodesAttribute : Attribute
        {
            public int max;

            public DisallowMultipleNodesAttribute(int max = 1)
            {
                this.max = max;
            }
        }

        /// <summary>The node's colour in the editor, kept as given.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public string hex;
            public float r, g, b;

            public NodeTintAttribute(float r, float g, float b)
            {
                this.r = r;
                this.g = g;
                this.b = b;
            }

            public NodeTintAttribute(string hex)
            {
                this.hex = hex;
            }

            public NodeTintAttribute(byte r, byte g, byte b)
            {
                this.r = r / 255f;
                this.g = g / 255f;
                this.b = b / 255f;
            }
        }

        /// <summary>The node's width in the editor.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }

        /// <summary>
        /// Serializable port table: Unity keeps dictionaries as parallel key and value lists, which loaded data
        /// fills; the table is rebuilt from them when the node first updates its ports.
        /// </summary>
        [Serializable]
        private class NodePortDictionary : Dictionary<string, NodePort>
        {
            [SerializeField] private List<string> keys = new List<string>();
            [SerializeField] private List<NodePort> values = new List<NodePort>();

            public void OnBeforeSerialize()
            {
                keys.Clear();
                values.Clear();
                foreach (KeyValuePair<string, NodePort> pair in this)
                {
                    keys.Add(pair.Key);
                    values.Add(pair.Value);
                }
            }

            /// <summary>Moves the ports held in the lists (from loaded data) into the table.</summary>
            public void OnAfterDeserialize()
            {
                if (keys == null || values == null)
                    return;
                if (keys.Count != values.Count)
                    throw new Exception("there are " + keys.Count + " keys and " + values.Count + " values after deserialization.");
                for (int i = 0; i < keys.Count; i++)
                {
                    if (!ContainsKey(keys[i]))
                        this[keys[i]] = values[i];
                }
                keys.Clear();
                values.Clear();
            }
        }
    }
}
