// Stand-in for xNode's NodeGraph: the asset holding a graph's nodes (serialized as "nodes", as xNode names it).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    [Serializable]
    public abstract class NodeGraph : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        [SerializeField] public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node
        {
            return AddNode(typeof(T)) as T;
        }

        public virtual Node AddNode(Type type)
        {
            // This stub builds the node with Activator, where xNode uses
            // ScriptableObject.CreateInstance, so the node type needs a public parameterless
            // constructor.
            Node node = (Node)Activator.CreateInstance(type);
            node.graph = this;
            node.UpdatePorts();
            nodes.Add(node);
            return node;
        }

        public virtual void RemoveNode(Node node)
        {
            node.ClearConnections();
            nodes.Remove(node);
        }

        public virtual void Clear()
        {
            nodes.Clear();
        }
    }
}
