/*
 * Folds values into a running 32-bit hash so two world states can be compared by a single number.
 * The int and long overloads step the hash as hash * 31 + value. Other overloads reduce their
 * input to those, or hand a copy to an IVerifyHash object whose result becomes the new hash, and
 * lists feed their items in order. An optional VerifyDebug records each intermediate hash with the
 * caller's file and line, and GenerateReport compares two records to show where they split. The
 * static tests hash world states once, then hash again with recorders only when the results
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public struct VerifyHash
    {
        /// <summary>
        /// This is false only for default(VerifyHash) or new VerifyHash(), whose hash starts at 0
        /// instead of the seed. Advance then logs an error but still mixes the value in.
        /// </summary>
        private bool initialized;

        public int hash;

        // NOTE: -------------------------------------------
        // NOTE: CHANGING THIS FILE WILL DESYNC THE GAME!!!!
        // NOTE: CHANGING THIS FILE WILL DESYNC THE GAME!!!!
        // NOTE: CHANGING THIS FILE WILL DESYNC THE GAME!!!!
        // NOTE: -------------------------------------------

        //  optional debug
        public VerifyDebug debug;

        public VerifyHash(VerifyDebug setDebug, int? setInitialHash = null)
        {
            initialized = true;
            // An explicit initial hash, including 0, is used as given; otherwise the seed is 19.
            hash = setInitialHash ?? 19;

            debug = setDebug;
        }

        public void Advance(int value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            if (!initialized)
            {
                Log.Error(LogGroups.Engine, "VerifyHash not initialized.  Please do not use the default constructor.  Instead of 'new VerifyHash()', use 'new VerifyHash(null)'.");
            }
            // Example: starting from 19, Advance(5) gives 19 * 31 + 5 = 594. Overflow wraps in the
            // default unchecked context. Because each step multiplies first, changing the order of
            // calls changes the result.
            this.hash = this.hash * 31 + value;
            debug?.Trace(hash, null, methodName, sourceFile, lineNumber);
        }

        public void Advance(long value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            if (!initialized)
            {
                Log.Error(LogGroups.Engine, "VerifyHash not initialized.  Please do not use the default constructor.  Instead of 'new VerifyHash()', use 'new VerifyHash(null)'.");
            }
            // The step is computed in 64 bits, and the cast back to int keeps its low 32 bits.
            this.hash = (int)(this.hash * 31L + value);
            debug?.Trace(hash, null, methodName, sourceFile, lineNumber);
        }

        public void Advance<T>(T obj, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
            where T : class, IVerifyHash
        {
            // A null object is mixed in as the int 0 through the int overload, which also traces
            // it.
            if (obj == null)
            {
                this.Advance(0, methodName, sourceFile, lineNumber);
                return;
            }

            if (!initialized)
            {
                Log.Error(LogGroups.Engine, "VerifyHash not initialized.  Please do not use the default constructor.  Instead of 'new VerifyHash()', use 'new VerifyHash(null)'.");
            }
            // GetVerifyHash receives a copy of this struct, and its return value replaces the
            // hash. The copy holds the same VerifyDebug reference, so any traces it makes go to
            // the same record ahead of the trace below.
            this.hash = obj.GetVerifyHash(this);
            debug?.Trace(hash, null, methodName, sourceFile, lineNumber);
        }

        public void AdvanceStruct<T>(T obj, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
            where T : struct, IVerifyHash
        {
            if (!initialized)
            {
                Log.Error(LogGroups.Engine, "VerifyHash not initialized.  Please do not use the default constructor.  Instead of 'new VerifyHash()', use 'new VerifyHash(null)'.");
            }
            // This matches the class overload but has no null check, since T is a value type.
            this.hash = obj.GetVerifyHash(this);
            debug?.Trace(hash, null, methodName, sourceFile, lineNumber);
        }

        public void Advance(bool value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            // true mixes in 1 and false mixes in 0; starting from 19, Advance(true) gives 590.
            this.Advance(value ? 1 : 0, methodName, sourceFile, lineNumber);
        }

        public void Advance(uint value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            // The cast keeps the bit pattern in the default unchecked context, so uint.MaxValue
            // mixes in as -1.
            this.Advance((int)value, methodName, sourceFile, lineNumber);
        }

        public void Advance(string text, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            // A null string is mixed in as 0; otherwise the text's ConsistentHash value is used.
            int hash = text == null ? 0 : ConsistentHash.GetHash(text);
            this.Advance(hash, methodName, sourceFile, lineNumber);
        }

        public void Advance(EntityHandle value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0) => AdvanceStruct(value, methodName, sourceFile, lineNumber);
        public void Advance<T>(Handle<T> value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0) where T : IWorldHandle => AdvanceStruct(value, methodName, sourceFile, lineNumber);
        /// <summary>
        /// Hashes the raw fixed-point representation through whichever integer overload matches its
        /// type.
        /// </summary>
        public void Advance(Fix value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0) => Advance(value.Raw, methodName, sourceFile, lineNumber);
        public void Advance(FixVec2 value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            // Components go in X then Y order, and swapping them changes the hash. Starting from
            // 19 with X=1 and Y=2 the result is 590 * 31 + 2 = 18292, while Y first gives 591 * 31
            // + 1 = 18322.
            Advance(value.X.Raw, methodName, sourceFile, lineNumber);
            Advance(value.Y.Raw, methodName, sourceFile, lineNumber);
        }

        public void Advance(FixVec3 value, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            Advance(value.X.Raw, methodName, sourceFile, lineNumber);
            Advance(value.Y.Raw, methodName, sourceFile, lineNumber);
            Advance(value.Z.Raw, methodName, sourceFile, lineNumber);
        }

        public void AdvanceList<T>(IReadOnlyList<T> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
            where T : class, IVerifyHash
        {
            // Items are mixed one at a time in list order, and null items take the null branch of
            // Advance. An empty list leaves the hash unchanged, and a null list throws on
            // list.Count.
            for (var i = 0; i < list.Count; ++i)
            {
                this.Advance(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceStructList<T>(IReadOnlyList<T> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
            where T : struct, IVerifyHash
        {
            for (var i = 0; i < list.Count; ++i)
            {
                this.AdvanceStruct(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceList(IReadOnlyList<string> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                Advance(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceList(IReadOnlyList<int> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                Advance(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceList(IReadOnlyList<float> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                // Each float is converted with ToFix and hashed through the Fix overload rather
                // than as float bits.
                Advance(list[i].ToFix(), methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceList(IReadOnlyList<byte> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                // Each byte widens to int and takes the int overload.
                Advance(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public void AdvanceList(IReadOnlyList<EntityHandle> list, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                AdvanceStruct(list[i], methodName, sourceFile, lineNumber);
            }
        }

        public override string ToString()
        {
            return this.hash.ToString();
        }

    }

    public class VerifyDebug
    {
        /// <summary>
        /// hashCodes and descs grow together, so index i in one matches index i in the other.
        /// </summary>
        public List<int> hashCodes = new List<int>();
        public List<string> descs = new List<string>();

        public void Trace(int hash, object value, string methodName, string sourceFile, int lineNumber)
        {
            // Trims the path up to and including "Scripts" plus one separator, so
            // /proj/Assets/Scripts/Game/Unit.cs becomes Game/Unit.cs. A path without "Scripts", or
            // one that starts with it at index 0, is kept whole.
            var scriptsLoc = sourceFile.IndexOf("Scripts");
            var scriptsEnd = scriptsLoc + "Scripts".Length + 1;
            if (scriptsLoc > 0 && scriptsEnd < sourceFile.Length)
            {
                sourceFile = sourceFile.Substring(scriptsEnd);
            }
            var valueStr = "";
            if (value != null)
            {
                valueStr = $" (value: {value})";
            }
            // Each line starts with its sequence number, which is the count before this add.
            descs.Add($"{hashCodes.Count} hash {hash}{valueStr}, {sourceFile}, {lineNumber}");
            hashCodes.Add(hash);

        }

        public static int FindFirstDifferingHash(VerifyDebug debugA, VerifyDebug debugB)
        {
            // Returns the first index where the hashes differ. If one list is a prefix of the
            // other it returns the shorter length, and -1 when both match fully. Example: [5, 7,
            // 9] against [5, 7] gives 2.
            var countMin = Math.Min(debugA.hashCodes.Count, debugB.hashCodes.Count);
            for (var i = 0; i < countMin; i++)
            {
                if (debugA.hashCodes[i] != debugB.hashCodes[i])
                {
                    return i;
                }
            }
            if (debugA.hashCodes.Count != debugB.hashCodes.Count)
            {
                return countMin;
            }
            return -1;
        }

        public static string GenerateReport(VerifyDebug debugA, VerifyDebug debugB)
        {
            var info = new StringBuilder();
            var firstDiff = VerifyDebug.FindFirstDifferingHash(debugA, debugB);
            var didDiffer = firstDiff >= 0 ? $"Difference at {firstDiff}" : $"No difference";
            info.AppendLine("VerifyHashDebug Report: " + didDiffer);
            if (firstDiff < 0)
            {
                return info.ToString();
            }
            for (var t = 0; t < 2; ++t)
            {
                var debug = t == 0 ? debugA : debugB;
                info.AppendLine((t == 0 ? "A" : "B") + ":");
                // Prints up to three lines for each side, ending at the first difference. The
                // bounds check covers a side that stopped before that index.
                for (var i = firstDiff - 2; i <= firstDiff; ++i)
                {
                    if (i >= 0 && i < debug.descs.Count)
                    {
                        info.AppendLine("  " + debug.descs[i]);
                    }
                }
            }

            info.AppendLine("VerifyHashDebug Report done");

            return info.ToString();
        }

        public string Dump()
        {
            var str = new StringBuilder();
            for (var i = 0; i < descs.Count; i++)
            {
                str.AppendLine(descs[i]);
            }
            return str.ToString();
        }

        public static bool TestFbSerialize(WorldState worldState, bool log)
        {
            // Round-trips the state through FlatBuffer bytes and compares the hashes of the
            // original and the result; the report text is discarded.
            var fbBytes = Ares.Networking.FlatBufferMessage.GetBytes(worldState);
            var fbMessage = Ares.Networking.FlatBufferMessage.DeserializeFromBinary(fbBytes);
            var worldStateDeserialized = fbMessage.message.AsFbWorldState();
            return TestWorldStatesEqual(worldState, worldStateDeserialized, log, false, out var report, "Test FlatBuffer serialization of WorldState");
        }

        public static bool TestCopyTo(WorldState worldState, bool log)
        {
            // Compares the hash of the state with the hash of a CopyTo copy made into a fresh
            // WorldState.
            return TestWorldStatesEqual(worldState, worldState.CopyTo(new WorldState(), WorldState.CopyOptions.None), log, false, out var report, "Test WorldState.CopyTo");
        }

        public static bool TestWorldStatesEqual(WorldState.IReadonly worldStateA, WorldState.IReadonly worldStateB, bool log, bool report, out string reportOut, string logTitle = "Test WorldStates equal")
        {
            reportOut = string.Empty;
            // A plain hash pass runs first. The traced passes below run only on a mismatch, and
            // only when a log or a report is requested.
            var hashA = worldStateA.GetVerifyHash(new VerifyHash(null));
            var hashB = worldStateB.GetVerifyHash(new VerifyHash(null));
            if (hashA != hashB && (log || report))
            {
                var str = new StringBuilder();
                var debugA = new VerifyDebug();
                var debugB = new VerifyDebug();
                // Hashing again with recorders attached lets GenerateReport find the first step
                // where the two sequences part.
                worldStateA.GetVerifyHash(new VerifyHash(debugA));
                worldStateB.GetVerifyHash(new VerifyHash(debugB));
                str.AppendLine($"{logTitle} Failed:");
                str.AppendLine(VerifyDebug.GenerateReport(debugA, debugB));
                reportOut = str.ToString();
                if (log)
                {
                    Log.Warning(LogGroups.Engine, reportOut);
                }
            }
            // reportOut stays empty on a match, or when both log and report are false.
            return hashA == hashB;
        }
    }
}
