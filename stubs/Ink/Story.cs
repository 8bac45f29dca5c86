// Stand-in for the ink runtime's Ink.Runtime.Story (an ink interpreter would outgrow its callers). It
// keeps the story's JSON, its saved state and the external functions bound to it, and ends at once:
// it never has a line to continue with.
using System;
using System.Collections.Generic;

namespace Ink.Runtime
{
    public enum ErrorType
    {
        Author,
        Warning,
        Error,
    }

    public delegate void ErrorHandler(string message, ErrorType type);

    public class Container
    {
        public string name;
    }

    public struct Pointer
    {
        public Container container;
        public int index;

        public bool isNull => container == null;
    }

    public class StoryState
    {
        /// <summary>
        /// Held only: the stand-in draws no random numbers for a story.
        /// </summary>
        public static Func<int> getTimeSeed;

        private string json;

        public Pointer currentPointer;
        public Pointer previousPointer;

        public string ToJson()
        {
            return json;
        }

        public void LoadJson(string json)
        {
            this.json = json;
        }
    }

    public class Story
    {
        private readonly string json;
        private readonly Dictionary<string, Delegate> externals = new Dictionary<string, Delegate>();

        public event ErrorHandler onError;
        public event Action onDidContinue;
        public event Action<string, object[]> onChoosePathString;

        public bool allowMissingExternalFunctions;

        public Story(string jsonString)
        {
            json = jsonString;
            state = new StoryState();
        }

        public StoryState state { get; private set; }

        public bool canContinue => false;

        public List<string> currentTags { get; } = new List<string>();

        public string ToJson()
        {
            return json;
        }

        /// <summary>
        /// The story has ended, so there is no line to give.
        /// </summary>
        public string Continue()
        {
            return string.Empty;
        }

        public void ChoosePathString(string path, bool resetCallstack = true, params object[] arguments)
        {
            onChoosePathString?.Invoke(path, arguments);
        }

        public void ResetState()
        {
            state = new StoryState();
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
