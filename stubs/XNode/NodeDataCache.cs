// Stand-in for xNode's NodeDataCache: finds, by reflection, the [Input]/[Output] fields of each node type
// (cached per type) and makes a node's ports match them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XNode
{
    public static class NodeDataCache
    {
        private static readonly Dictionary<Type, Dictionary<string, NodePort>> portDataCache =
            new Dictionary<Type, Dictionary<string, NodePort>>();

        /// <summary>
        /// Adds a port for every [Input]/[Output] field that has none, rebinds the existing ones (and their
        /// connections) to the node, and drops static ports whose field is gone. Dynamic ports are kept.
        /// </summary>
        public static void UpdatePorts(Node node, Dictionary<string, NodePort> ports)
        {
            Dictionary<string, NodePort> staticPorts = GetStaticPorts(node.GetType());

            List<string> stale = null;
            foreach (KeyValuePair<string, NodePort> pair in ports)
            {
                NodePort port = pair.Value;
                if (port == null)
                {
                    (stale ??= new List<string>()).Add(pair.Key);
                    continue;
                }
                NodePort definition;
                if (staticPorts.TryGetValue(pair.Key, out definition))
                {
                    if (port.IsDynamic || port.direction != definition.direction)
                    {
                        (stale ??= new List<string>()).Add(pair.Key);
                        continue;
                    }
                    port.Redefine(definition, node);
                }
                else if (port.IsStatic)
                {
                    (stale ??= new List<string>()).Add(pair.Key);
                }
                else
                {
                    port.Redefine(port, node);
                }
            }

            if (stale != null)
            {
                foreach (string key in stale)
                    ports.Remove(key);
            }

            foreach (NodePort definition in staticPorts.Values)
            {
                if (!ports.ContainsKey(definition.fieldName))
                    ports.Add(definition.fieldName, new NodePort(definition, node));
            }
        }

        private static Dictionary<string, NodePort> GetStaticPorts(Type nodeType)
        {
            Dictionary<string, NodePort> result;
            lock (portDataCache)
            {
                if (portDataCache.TryGetValue(nodeType, out result))
                    return result;
                result = new Dictionary<string, NodePort>();
                foreach (FieldInfo field in GetNodeFields(nodeType))
                {
                    if (field.IsDefined(typeof(Node.InputAttribute), false) || field.IsDefined(typeof(Node.OutputAttribute), false))
                    {
                        if (!result.ContainsKey(field.Name))
                            result.Add(field.Name, new NodePort(field));
                    }
                }
                portDataCache.Add(nodeType, result);
            }
            return result;
        }

        /// <summary>The instance fields of the type and of its bases up to Node, private ones included.</summary>
        private static List<FieldInfo> GetNodeFields(Type nodeType)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type type = nodeType; type != null && type != typeof(Node); type = type.BaseType)
            {
                fields.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                                               BindingFlags.DeclaredOnly));
            }
            return fields;
        }
    }
}
