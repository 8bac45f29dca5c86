/*
 * Thin wrappers over Unity's Profiler. Because of [Conditional("ENABLE_PROFILER")], calls to these
 * methods are removed at compile time unless that symbol is defined. Sample pairs a begin with an
 * end inside a using block. ReportElapsedTime is not conditional: it logs the wall-clock
 * milliseconds between its construction and its Dispose.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Profiling;

namespace LansaLix
{
    public static class ProfilingUtils
    {
        [Conditional("ENABLE_PROFILER")]
        public static void BeginSample(string name, string data = "")
        {
            // A non-empty data string is joined to the name with "_", so ("Load", "Map") shows up
            // as "Load_Map".
            if (!string.IsNullOrEmpty(data))
            {
                Profiler.BeginSample(name + "_" + data);
                return;
            }
            Profiler.BeginSample(name);
        }
        
        [Conditional("ENABLE_PROFILER")]
        public static void BeginSample(string name, UnityEngine.Object context)
        {
            Profiler.BeginSample(name, context);
        }
        
        [Conditional("ENABLE_PROFILER")]
        public static void EndSample()
        {
            Profiler.EndSample();
        }

        [Conditional("ENABLE_PROFILER")]
        public static void EndSample(string name, string data = "")
        {
            // The arguments are ignored, and the innermost open sample is closed.
            Profiler.EndSample();
        }

        public struct Sample : IDisposable
        {
            public Sample(string name, string data = "")
            {
                ProfilingUtils.BeginSample(name, data);
            }

            public Sample(string name, UnityEngine.Object context)
            {
                ProfilingUtils.BeginSample(name, context);
            }

            public void Dispose()
            {
                ProfilingUtils.EndSample();
            }
        }
        
        public class ReportElapsedTime : IDisposable
        {
            private readonly string _name;
            /// <summary>
            /// The stopwatch starts when the object is created, so the reported time covers the
            /// whole using block.
            /// </summary>
            private readonly Stopwatch _sw = Stopwatch.StartNew();
            
            public ReportElapsedTime(string name)
            {
                _name = name;
            }
            
            public void Dispose()
            {   
                _sw.Stop();
                Log.Info(LogGroups.GameData, $"ReportElapsedTime: {_name} took {_sw.ElapsedMilliseconds}ms");
            }
        }
    }
}
