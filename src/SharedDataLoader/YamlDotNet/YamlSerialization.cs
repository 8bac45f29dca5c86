// Adapter over the YamlDotNet package (YamlDotNet.Serialization) with the names and signatures the asset loader
// calls (LansaLix.SharedDataLoader.YamlDotNet.Serialization[.*]): a deserializer built from a chain of node
// deserializers and type converters over the package's parser, that fills objects field by field (Unity's
// serialized field names) and hands every value it reads to the asset loader's binary serializer as well, so
// that the binary cache mirrors the YAML.
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization.NodeDeserializers;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization.ObjectFactories;

namespace LansaLix.SharedDataLoader.YamlDotNet.Serialization
{
    public interface IObjectFactory
    {
        object Create(Type type);
    }

    public interface INodeDeserializer
    {
        /// <summary>Reads a value of expectedType if this deserializer handles what the parser is on; false leaves the parser where it was.</summary>
        bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value);
    }

    public interface IYamlTypeConverter
    {
        bool Accepts(Type type);

        object ReadYaml(IParser parser, Type type, IAresBinarySerializer binarySerializer);

        void WriteYaml(IEmitter emitter, object value, Type type);
    }

    public interface IDeserializer
    {
        object Deserialize(IParser parser, Type type);

        T Deserialize<T>(IParser parser);
    }

    public sealed class DeserializerBuilder
    {
        private IObjectFactory objectFactory = new DefaultObjectFactory();
        private readonly List<INodeDeserializer> nodeDeserializers = new List<INodeDeserializer>();
        private readonly List<IYamlTypeConverter> typeConverters = new List<IYamlTypeConverter>();
        private bool ignoreUnmatched;
        private IAresBinarySerializer binarySerializer;
        private readonly ObjectNodeDeserializer objectNodeDeserializer;

        public DeserializerBuilder()
        {
            objectNodeDeserializer = new ObjectNodeDeserializer(() => objectFactory, () => ignoreUnmatched);
            nodeDeserializers.Add(new TypeConverterNodeDeserializer(typeConverters));
            nodeDeserializers.Add(new NullNodeDeserializer());
            nodeDeserializers.Add(new ScalarNodeDeserializer());
            nodeDeserializers.Add(new ArrayNodeDeserializer());
            nodeDeserializers.Add(new CollectionNodeDeserializer());
            nodeDeserializers.Add(objectNodeDeserializer);
        }

        /// <summary>Fields in the text that the type lacks are skipped instead of failing.</summary>
        public DeserializerBuilder IgnoreUnmatchedProperties()
        {
            ignoreUnmatched = true;
            return this;
        }

        public DeserializerBuilder WithObjectFactory(IObjectFactory factory)
        {
            objectFactory = factory ?? throw new ArgumentNullException(nameof(factory));
            return this;
        }

        /// <summary>Puts the deserializer first in the chain, ahead of the stock ones.</summary>
        public DeserializerBuilder WithNodeDeserializer(INodeDeserializer nodeDeserializer)
        {
            if (nodeDeserializer == null)
                throw new ArgumentNullException(nameof(nodeDeserializer));
            nodeDeserializers.Insert(0, nodeDeserializer);
            return this;
        }

        /// <summary>The deserializer of that type in the chain (for wrapping it), or null.</summary>
        public INodeDeserializer FindNodeDeserializer(Type nodeDeserializerType)
        {
            foreach (INodeDeserializer nodeDeserializer in nodeDeserializers)
            {
                if (nodeDeserializer.GetType() == nodeDeserializerType)
                    return nodeDeserializer;
            }
            return null;
        }

        public DeserializerBuilder WithTypeConverter(IYamlTypeConverter typeConverter)
        {
            typeConverters.Add(typeConverter ?? throw new ArgumentNullException(nameof(typeConverter)));
            return this;
        }

        /// <summary>The binary serializer that every value read is handed to.</summary>
        public DeserializerBuilder WithAresBinarySerializer(IAresBinarySerializer serializer)
        {
            binarySerializer = serializer;
            return this;
        }

        public IDeserializer Build()
        {
            return new Deserializer(new List<INodeDeserializer>(nodeDeserializers), binarySerializer);
        }
    }

    public sealed class Deserializer : IDeserializer
    {
        private readonly List<INodeDeserializer> nodeDeserializers;
        private readonly IAresBinarySerializer binarySerializer;

        internal Deserializer(List<INodeDeserializer> nodeDeserializers, IAresBinarySerializer binarySerializer)
        {
            this.nodeDeserializers = nodeDeserializers;
            this.binarySerializer = binarySerializer;
        }

        /// <summary>Reads one value of the type from where the parser is (past a stream or document start if it is on one).</summary>
        public object Deserialize(IParser parser, Type type)
        {
            parser.Allow<StreamStart>();
            bool hasDocumentStart = parser.Allow<DocumentStart>() != null;
            object result = DeserializeValue(parser, type, binarySerializer);
            if (hasDocumentStart)
                parser.Allow<DocumentEnd>();
            return result;
        }

        public T Deserialize<T>(IParser parser)
        {
            return (T)Deserialize(parser, typeof(T));
        }

        private object DeserializeValue(IParser parser, Type expectedType, IAresBinarySerializer serializer)
        {
            ParsingEvent current = parser.Peek<ParsingEvent>();
            foreach (INodeDeserializer nodeDeserializer in nodeDeserializers)
            {
                if (nodeDeserializer.Deserialize(parser, expectedType, DeserializeValue, serializer, out object value))
                    return value;
            }
            throw new YamlException(current != null ? current.Start : default(Mark), current != null ? current.End : default(Mark),
                "No node deserializer was able to deserialize the node into type " + expectedType.AssemblyQualifiedName);
        }
    }
}

namespace LansaLix.SharedDataLoader.YamlDotNet.Serialization.ObjectFactories
{
    /// <summary>Makes objects with their parameterless constructor, private ones included.</summary>
    public sealed class DefaultObjectFactory : IObjectFactory
    {
        public object Create(Type type)
        {
            return Activator.CreateInstance(type, true);
        }
    }
}
