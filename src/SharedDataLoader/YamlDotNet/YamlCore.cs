// Adapter over the YamlDotNet package (YamlDotNet.Core): the parser and the parsing events under the names the
// asset loader calls (LansaLix.SharedDataLoader.YamlDotNet.Core[.Events]). The package's parser does the parsing;
// its events are handed on as these, with marks as int offsets into the text.
using System;
using System.IO;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;

namespace LansaLix.SharedDataLoader.YamlDotNet.Core
{
    /// <summary>A position in the YAML text.</summary>
    public struct Mark
    {
        /// <summary>
        /// Index is the offset into the text as the package counts it; Line and Column are carried
        /// over unchanged.
        /// </summary>
        public int Index;
        public int Line;
        public int Column;

        public Mark(int index, int line, int column)
        {
            Index = index;
            Line = line;
            Column = column;
        }

        /// <summary>
        /// Copies the package's mark, casting each of its three values to int.
        /// </summary>
        internal static Mark From(global::YamlDotNet.Core.Mark mark)
        {
            return new Mark((int)mark.Index, (int)mark.Line, (int)mark.Column);
        }

        /// <summary>
        /// Used in YamlException messages, e.g. "Line: 3, Col: 5, Idx: 40".
        /// </summary>
        public override string ToString()
        {
            return "Line: " + Line + ", Col: " + Column + ", Idx: " + Index;
        }
    }

    public interface IParser
    {
        /// <summary>The event at the parser's position; null before the first MoveNext.</summary>
        ParsingEvent Current { get; }

        /// <summary>
        /// Advances to the next event; returns false once the stream is exhausted.
        /// </summary>
        bool MoveNext();
    }

    public interface IEmitter
    {
        void Emit(ParsingEvent @event);
    }

    public class YamlException : Exception
    {
        public Mark Start { get; }
        public Mark End { get; }

        /// <summary>
        /// Used when there is no event to point at, so Start and End keep their default marks.
        /// </summary>
        public YamlException(string message) : base(message)
        {
        }

        /// <summary>
        /// Both marks prefix the message, e.g. "(Line: 2, Col: 1, Idx: 10) - (Line: 2, Col: 4, Idx:
        /// 13): ...".
        /// </summary>
        public YamlException(Mark start, Mark end, string message) : base("(" + start + ") - (" + end + "): " + message)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>Reads YAML text with the package's parser.</summary>
    public class Parser : IParser
    {
        /// <summary>
        /// The package parser does the actual reading; this class only translates its events.
        /// </summary>
        private readonly global::YamlDotNet.Core.Parser parser;
        /// <summary>
        /// The translated form of parser.Current, rebuilt on every successful MoveNext and set to
        /// null at the end.
        /// </summary>
        private ParsingEvent current;

        public Parser(TextReader input)
        {
            parser = new global::YamlDotNet.Core.Parser(input);
        }

        public ParsingEvent Current { get { return current; } }

        public bool MoveNext()
        {
            // At the end of the stream Current becomes null. Peek then tries MoveNext again, and
            // Expect reports the null as end of stream.
            if (!parser.MoveNext())
            {
                current = null;
                return false;
            }
            // Each event is converted once here, so repeated reads of Current return the same
            // object.
            current = ParsingEvent.From(parser.Current);
            return true;
        }
    }

    public static class ParserExtensions
    {
        /// <summary>Consumes the current event, which must be a T.</summary>
        public static T Expect<T>(this IParser parser) where T : ParsingEvent
        {
            // Allow does both the check and the consume; only a null result needs handling here.
            T @event = parser.Allow<T>();
            if (@event == null)
            {
                // A null Current means the stream ran out. Otherwise the message names the
                // expected and actual event types, e.g. Scalar expected but MappingStart found.
                ParsingEvent current = parser.Current;
                if (current == null)
                    throw new YamlException("Expected '" + typeof(T).Name + "', got nothing (end of stream).");
                throw new YamlException(current.Start, current.End, "Expected '" + typeof(T).Name + "', got '" + current.GetType().Name + "' (at " + current.Start + ").");
            }
            return @event;
        }

        /// <summary>Consumes the current event if it is a T; null (nothing consumed) otherwise.</summary>
        public static T Allow<T>(this IParser parser) where T : ParsingEvent
        {
            // Peek may itself call MoveNext once to load the first event; this second MoveNext is
            // what consumes the matched event.
            T @event = parser.Peek<T>();
            if (@event != null)
                parser.MoveNext();
            return @event;
        }

        /// <summary>The current event if it is a T (not consumed); null otherwise.</summary>
        public static T Peek<T>(this IParser parser) where T : ParsingEvent
        {
            // Loads lazily: while Current is null the parser is advanced once, so the first Peek
            // on a fresh parser sees StreamStart. A different type returns null without consuming
            // anything.
            if (parser.Current == null && !parser.MoveNext())
                return null;
            return parser.Current as T;
        }

        public static bool Accept<T>(this IParser parser) where T : ParsingEvent
        {
            return parser.Peek<T>() != null;
        }

        public static bool Accept<T>(this IParser parser, out T @event) where T : ParsingEvent
        {
            @event = parser.Peek<T>();
            return @event != null;
        }

        public static bool TryConsume<T>(this IParser parser, out T @event) where T : ParsingEvent
        {
            @event = parser.Allow<T>();
            return @event != null;
        }

        /// <summary>Consumes the current event and, if it opens a mapping or sequence, all it holds.</summary>
        public static void SkipThisAndNestedEvents(this IParser parser)
        {
            // depth counts open containers through NestingIncrease. At a MappingStart, depth
            // becomes 1, a Scalar keeps it at 1, and MappingEnd brings it to 0, so the loop ends
            // after consuming that end. At a lone Scalar depth stays 0, so only that event is
            // consumed.
            int depth = 0;
            do
            {
                ParsingEvent @event = parser.Peek<ParsingEvent>();
                // Returns quietly, without an error, if the stream ends inside the node being
                // skipped.
                if (@event == null)
                    return;
                depth += @event.NestingIncrease;
                parser.MoveNext();
            }
            while (depth > 0);
        }
    }
}

namespace LansaLix.SharedDataLoader.YamlDotNet.Core.Events
{
    /// <summary>
    /// Base for the loader's events: From builds one from a package event, and NestingIncrease lets
    /// callers track depth without checking types.
    /// </summary>
    public abstract class ParsingEvent
    {
        public Mark Start { get; protected set; }
        public Mark End { get; protected set; }

        /// <summary>+1 for an event that opens a mapping or sequence, -1 for one that closes it.</summary>
        public virtual int NestingIncrease { get { return 0; } }

        /// <summary>
        /// Maps each package event to the loader's type of the same name; empty anchors and tags
        /// become null rather than empty strings.
        /// </summary>
        internal static ParsingEvent From(global::YamlDotNet.Core.Events.ParsingEvent source)
        {
            ParsingEvent result;
            switch (source)
            {
                case global::YamlDotNet.Core.Events.Scalar scalar:
                    // Only the Plain style sets IsPlainImplicit; single-quoted, double-quoted,
                    // literal and folded scalars all give false.
                    result = new Scalar(scalar.Anchor.IsEmpty ? null : scalar.Anchor.Value, scalar.Tag.IsEmpty ? null : scalar.Tag.Value,
                        scalar.Value, scalar.Style == global::YamlDotNet.Core.ScalarStyle.Plain, scalar.IsKey);
                    break;
                case global::YamlDotNet.Core.Events.MappingStart mappingStart:
                    result = new MappingStart(mappingStart.Anchor.IsEmpty ? null : mappingStart.Anchor.Value, mappingStart.Tag.IsEmpty ? null : mappingStart.Tag.Value);
                    break;
                case global::YamlDotNet.Core.Events.MappingEnd _:
                    result = new MappingEnd();
                    break;
                case global::YamlDotNet.Core.Events.SequenceStart sequenceStart:
                    result = new SequenceStart(sequenceStart.Anchor.IsEmpty ? null : sequenceStart.Anchor.Value, sequenceStart.Tag.IsEmpty ? null : sequenceStart.Tag.Value);
                    break;
                case global::YamlDotNet.Core.Events.SequenceEnd _:
                    result = new SequenceEnd();
                    break;
                case global::YamlDotNet.Core.Events.AnchorAlias alias:
                    // Only the alias's anchor name is kept.
                    result = new AnchorAlias(alias.Value.Value);
                    break;
                case global::YamlDotNet.Core.Events.DocumentStart _:
                    result = new DocumentStart();
                    break;
                case global::YamlDotNet.Core.Events.DocumentEnd _:
                    result = new DocumentEnd();
                    break;
                case global::YamlDotNet.Core.Events.StreamStart _:
                    result = new StreamStart();
                    break;
                case global::YamlDotNet.Core.Events.StreamEnd _:
                    result = new StreamEnd();
                    break;
                // Any other package event, such as a comment, becomes a Comment holding that
                // event's ToString text instead of failing.
                default:
                    result = new Comment(source.ToString());
                    break;
            }
            // The marks are set here for every type, which is why Start and End have protected
            // setters.
            result.Start = Mark.From(source.Start);
            result.End = Mark.From(source.End);
            return result;
        }
    }

    /// <summary>
    /// Anchor and Tag are null when the node had none.
    /// </summary>
    public abstract class NodeEvent : ParsingEvent
    {
        public string Anchor { get; }
        public string Tag { get; }

        protected NodeEvent(string anchor, string tag)
        {
            Anchor = anchor;
            Tag = tag;
        }
    }

    public sealed class Scalar : NodeEvent
    {
        public string Value { get; }
        /// <summary>Written without quotes (so "~", "null" or nothing read as null).</summary>
        public bool IsPlainImplicit { get; }
        /// <summary>
        /// True when the package reports the scalar as a mapping key.
        /// </summary>
        public bool IsKey { get; }

        /// <summary>
        /// Builds a plain, untagged, unanchored scalar that is not a key.
        /// </summary>
        public Scalar(string value) : this(null, null, value, true, false)
        {
        }

        public Scalar(string anchor, string tag, string value, bool isPlainImplicit, bool isKey) : base(anchor, tag)
        {
            Value = value;
            IsPlainImplicit = isPlainImplicit;
            IsKey = isKey;
        }

        public override string ToString()
        {
            return "Scalar [value = " + Value + "]";
        }
    }

    public sealed class MappingStart : NodeEvent
    {
        public MappingStart(string anchor = null, string tag = null) : base(anchor, tag) { }
        public override int NestingIncrease { get { return 1; } }
    }

    public sealed class MappingEnd : ParsingEvent
    {
        public override int NestingIncrease { get { return -1; } }
    }

    public sealed class SequenceStart : NodeEvent
    {
        public SequenceStart(string anchor = null, string tag = null) : base(anchor, tag) { }
        public override int NestingIncrease { get { return 1; } }
    }

    public sealed class SequenceEnd : ParsingEvent
    {
        public override int NestingIncrease { get { return -1; } }
    }

    public sealed class AnchorAlias : ParsingEvent
    {
        public string Value { get; }

        public AnchorAlias(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Documents and streams also count as nesting levels, so SkipThisAndNestedEvents started at a
    /// DocumentStart or StreamStart consumes through the matching end.
    /// </summary>
    public sealed class DocumentStart : ParsingEvent
    {
        public override int NestingIncrease { get { return 1; } }
    }

    public sealed class DocumentEnd : ParsingEvent
    {
        public override int NestingIncrease { get { return -1; } }
    }

    public sealed class StreamStart : ParsingEvent
    {
        public override int NestingIncrease { get { return 1; } }
    }

    public sealed class StreamEnd : ParsingEvent
    {
        public override int NestingIncrease { get { return -1; } }
    }

    /// <summary>
    /// Also serves as the fallback for package events that have no type of their own here.
    /// </summary>
    public sealed class Comment : ParsingEvent
    {
        public string Value { get; }

        public Comment(string value)
        {
            Value = value;
        }
    }
}
