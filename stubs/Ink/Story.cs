// Stand-in for the ink runtime's Ink.Runtime.Story. It runs a story in the ink compiler's JSON
// (inkVersion 21) for the part the game's stories use: knots and anonymous sub-containers, text,
// newlines, tags, evaluation mode with string values and pop, calls of bound external functions,
// diverts to a knot, and done/end. Anything else in the content is passed over.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace Ink.Runtime
{
    public enum ErrorType
    {
        Author,
        Warning,
        Error,
    }

    public delegate void ErrorHandler(string message, ErrorType type);

    /// <summary>
    /// A JSON array of the story: its content (text and commands as strings, objects as JsonObject,
    /// anonymous sub-containers as Container) and the named sub-containers of its last element.
    /// </summary>
    public class Container
    {
        public string name;

        internal readonly List<object> content = new List<object>();
        internal readonly Dictionary<string, Container> named = new Dictionary<string, Container>();

        internal static Container Parse(JsonArray array, string name)
        {
            var container = new Container { name = name };
            for (int i = 0; i < array.Count - 1; i++)
            {
                JsonNode node = array[i];
                if (node is JsonArray subArray)
                {
                    container.content.Add(Parse(subArray, null));
                }
                else if (node is JsonObject obj)
                {
                    container.content.Add(obj);
                }
                else
                {
                    container.content.Add(node?.GetValue<string>());
                }
            }
            // Flag and name keys ("#f", "#n") hold no array and are left out.
            if (array[array.Count - 1] is JsonObject tail)
            {
                foreach (KeyValuePair<string, JsonNode> entry in tail)
                {
                    if (entry.Value is JsonArray namedArray)
                    {
                        container.named[entry.Key] = Parse(namedArray, entry.Key);
                    }
                }
            }
            return container;
        }
    }

    public struct Pointer
    {
        public Container container;
        public int index;

        public bool isNull => container == null;
    }

    /// <summary>
    /// The story's position: a stack of pointers, the root or a knot at the bottom and the
    /// anonymous sub-containers entered above it. An empty stack is a stopped story.
    /// </summary>
    public class StoryState
    {
        /// <summary>
        /// Held only: the stand-in draws no random numbers for a story.
        /// </summary>
        public static Func<int> getTimeSeed;

        private readonly Container root;

        internal readonly List<Pointer> frames = new List<Pointer>();

        internal StoryState(Container root)
        {
            this.root = root;
            frames.Add(new Pointer { container = root });
        }

        public Pointer currentPointer => frames.Count > 0 ? frames[frames.Count - 1] : default;
        public Pointer previousPointer;

        internal Container FindKnot(string name)
        {
            if (name == null)
            {
                return root;
            }
            if (!root.named.TryGetValue(name, out Container knot))
            {
                throw new Exception("The story has no knot named '" + name + "'.");
            }
            return knot;
        }

        /// <summary>
        /// The bottom container's knot name (null for the root) and the index of every frame; a
        /// frame's container is the sub-container just before its parent's index.
        /// </summary>
        public string ToJson()
        {
            var indices = new JsonArray();
            foreach (Pointer frame in frames)
            {
                indices.Add(frame.index);
            }
            return new JsonObject { ["knot"] = frames.Count > 0 ? frames[0].container.name : null, ["indices"] = indices }.ToJsonString();
        }

        public void LoadJson(string json)
        {
            JsonNode saved = JsonNode.Parse(json);
            frames.Clear();
            Container container = FindKnot((string)saved["knot"]);
            foreach (JsonNode index in saved["indices"].AsArray())
            {
                if (frames.Count > 0)
                {
                    Pointer parent = frames[frames.Count - 1];
                    container = (Container)parent.container.content[parent.index - 1];
                }
                frames.Add(new Pointer { container = container, index = (int)index });
            }
        }
    }

    public class Story
    {
        private readonly string json;
        private readonly Container root;
        private readonly Dictionary<string, Delegate> externals = new Dictionary<string, Delegate>();

        public event ErrorHandler onError;
        public event Action onDidContinue;
        public event Action<string, object[]> onChoosePathString;

        public bool allowMissingExternalFunctions;

        public Story(string jsonString)
        {
            json = jsonString;
            root = Container.Parse(JsonNode.Parse(jsonString)["root"].AsArray(), null);
            state = new StoryState(root);
        }

        public StoryState state { get; private set; }

        public bool canContinue => state.frames.Count > 0;

        public List<string> currentTags { get; } = new List<string>();

        public string ToJson()
        {
            return json;
        }

        /// <summary>
        /// Runs from the pointer until a newline ends a line with text, or the story stops, and
        /// gives that line with its newline ("" when the run had no text). External functions are
        /// called where the story reaches them.
        /// </summary>
        public string Continue()
        {
            if (!canContinue)
            {
                throw new Exception("The story can't continue: check canContinue before calling Continue.");
            }
            currentTags.Clear();

            var line = new StringBuilder();
            var text = new StringBuilder();
            var values = new Stack<object>();
            bool evaluating = false;
            bool inString = false;
            bool inTag = false;
            List<Pointer> frames = state.frames;
            while (frames.Count > 0)
            {
                Pointer pointer = frames[frames.Count - 1];
                if (pointer.index >= pointer.container.content.Count)
                {
                    frames.RemoveAt(frames.Count - 1);
                    continue;
                }
                object element = pointer.container.content[pointer.index];
                state.previousPointer = pointer;
                pointer.index++;
                frames[frames.Count - 1] = pointer;

                if (element is Container sub)
                {
                    frames.Add(new Pointer { container = sub });
                }
                else if (element is JsonObject obj)
                {
                    if (obj["x()"] != null)
                    {
                        CallExternal((string)obj["x()"], obj["exArgs"] != null ? (int)obj["exArgs"] : 0, values);
                    }
                    else if (obj["->"] != null)
                    {
                        frames.Clear();
                        frames.Add(new Pointer { container = state.FindKnot((string)obj["->"]) });
                    }
                }
                else if (element is string command)
                {
                    if (command.StartsWith("^"))
                    {
                        if (inTag || inString)
                        {
                            text.Append(command, 1, command.Length - 1);
                        }
                        else if (!evaluating)
                        {
                            line.Append(command, 1, command.Length - 1);
                        }
                    }
                    else if (command == "\n" && !evaluating && !inTag && line.Length > 0)
                    {
                        break;
                    }
                    else if (command == "ev" || command == "/ev")
                    {
                        evaluating = command == "ev";
                    }
                    else if (command == "str")
                    {
                        inString = true;
                        text.Clear();
                    }
                    else if (command == "#")
                    {
                        inTag = true;
                        text.Clear();
                    }
                    else if (command == "/str")
                    {
                        inString = false;
                        values.Push(text.ToString());
                    }
                    else if (command == "/#")
                    {
                        inTag = false;
                        currentTags.Add(text.ToString().Trim());
                    }
                    else if (command == "pop")
                    {
                        values.Pop();
                    }
                    else if (command == "done" || command == "end")
                    {
                        frames.Clear();
                    }
                }
            }

            string result = line.Length > 0 ? line.ToString().Trim() + "\n" : string.Empty;
            onDidContinue?.Invoke();
            return result;
        }

        /// <summary>
        /// Pops the arguments (the first deepest) and pushes the function's result. An unbound
        /// function is skipped when allowed, and otherwise is an error that stops the story.
        /// </summary>
        private void CallExternal(string funcName, int argCount, Stack<object> values)
        {
            var args = new object[argCount];
            for (int i = argCount - 1; i >= 0; i--)
            {
                args[i] = values.Pop();
            }
            if (externals.TryGetValue(funcName, out Delegate act))
            {
                values.Push(act.DynamicInvoke(args));
                return;
            }
            values.Push(null);
            if (allowMissingExternalFunctions)
            {
                return;
            }

            state.frames.Clear();
            string message = "Missing function binding for external '" + funcName + "'.";
            if (onError == null)
            {
                throw new Exception(message);
            }
            onError(message, ErrorType.Error);
        }

        public void ChoosePathString(string path, bool resetCallstack = true, params object[] arguments)
        {
            Container knot = state.FindKnot(path);
            state.frames.Clear();
            state.frames.Add(new Pointer { container = knot });
            onChoosePathString?.Invoke(path, arguments);
        }

        public void ResetState()
        {
            state = new StoryState(root);
        }

        public void BindExternalFunction(string funcName, Action act, bool lookaheadSafe = false)
        {
            Bind(funcName, act);
        }

        public void BindExternalFunction<T>(string funcName, Action<T> act, bool lookaheadSafe = false)
        {
            Bind(funcName, act);
        }

        public void BindExternalFunction<T1, T2, T3>(string funcName, Action<T1, T2, T3> act, bool lookaheadSafe = false)
        {
            Bind(funcName, act);
        }

        public void BindExternalFunction<T1, T2, T3, T4>(string funcName, Action<T1, T2, T3, T4> act, bool lookaheadSafe = false)
        {
            Bind(funcName, act);
        }

        private void Bind(string funcName, Delegate act)
        {
            if (externals.ContainsKey(funcName))
            {
                throw new Exception("Function '" + funcName + "' has already been bound.");
            }
            externals[funcName] = act;
        }
    }
}
