// Stand-in for Unity's UnityEngine.Debug (the engine can't be had here): logs to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
