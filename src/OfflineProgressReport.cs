/*
 * Keeps a bounded log of connect and disconnect events for each run, keyed by run seed, and turns
 * it into per-run durations. AddEntry appends to entries until there are MaxNumEntries of them and
 * a new run starts. After that, events only update the aggregate in additionalEntries, and its
 * non-null entryLast marks the report as full. CreateRunEntries groups consecutive entries that
 * share a seed, and MigrateToAdditionalEntries uses it to fold runs past the limit into the
 * aggregate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace LansaLix
{
    public sealed class OfflineProgressReport
    {
        public const int MaxNumEntries = 50;

        public List<OfflineProgressReportEntry> entries = new List<OfflineProgressReportEntry>();
        public OfflineProgressReportAdditionalEntries additionalEntries = new OfflineProgressReportAdditionalEntries();

        public void Serialize(BinaryWriter writer)
        {
            // The layout is an Int32 count, then each entry in list order, then the aggregate
            // block. Deserialize reads it back in the same order.
            writer.Write(entries.Count);
            foreach (var entry in entries)
            {
                entry.Serialize(writer);
            }
            additionalEntries.Serialize(writer);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            var entryCount = reader.ReadInt32();
            for (var i = 0; i < entryCount; ++i)
            {
                var entry = new OfflineProgressReportEntry();
                entry.Deserialize(reader);
                entries.Add(entry);
            }
            // Streams before version 3 carry no aggregate block, so additionalEntries keeps its
            // defaults: zero runs, zero duration and no entryLast.
            if (version >= 3)
            {
                additionalEntries.Deserialize(reader);
            }
        }

        public bool IsFull() => additionalEntries.entryLast != null;

        public void AddEntry(OfflineProgressReportEntry entryNew)
        {
            if (!IsFull())
            {
                // With an empty list the previous entry is a blank one of type None. A first
                // RunDisconnect therefore logs a warning while a first RunConnect does not, and in
                // neither case does a warning stop the add.
                var entryPrev = entries.Count == 0 ? new OfflineProgressReportEntry() : entries[^1];
                if (entryNew.entryType == OfflineProgressReportEntry.Type.RunConnect &&
                    entries.Count > 0 &&
                    entryPrev.entryType != OfflineProgressReportEntry.Type.RunDisconnect)
                {
                    Log.Warning(LogGroups.Engine,
                        $"Mismatched offline progress entry: entryPrev {entryPrev.entryType}, entryNew {entryNew.entryType}");
                }
                else if (entryNew.entryType == OfflineProgressReportEntry.Type.RunDisconnect &&
                         entryPrev.entryType != OfflineProgressReportEntry.Type.RunConnect)
                {
                    Log.Warning(LogGroups.Engine,
                        $"Mismatched offline progress entry: entryPrev {entryPrev.entryType}, entryNew {entryNew.entryType}");
                }
            }

            var isStartingNewRun = false;
            if (entryNew.entryType == OfflineProgressReportEntry.Type.RunConnect)
            {
                // A RunConnect starts a new run when nothing comes before it or its seed differs
                // from the latest event. Once the report is full, that latest event is taken from
                // entryLast. Reconnecting with the same seed continues the run.
                var lastEntry = IsFull() ? additionalEntries.entryLast
                    : (entries.Count > 0 ? entries[^1] : null);
                if (lastEntry == null || lastEntry.runSeed != entryNew.runSeed)
                {
                    isStartingNewRun = true;
                }
            }

            var firstOverflow = false;
            // Overflow is handled only at a run boundary, so a run in progress keeps adding to the
            // list past MaxNumEntries. Example: with exactly 50 entries the migration has nothing
            // to scan and returns. firstOverflow still sends the new RunConnect to the else
            // branch, which counts it as run 1 and stores it as entryLast, making the report full.
            if (!IsFull() && entries.Count >= MaxNumEntries && isStartingNewRun)
            {
                firstOverflow = true;
                MigrateToAdditionalEntries();
            }

            if (!IsFull() && !firstOverflow)
            {
                entries.Add(entryNew);
            }
            else
            {
                if (isStartingNewRun)
                {
                    ++additionalEntries.numRuns;
                }
                if (additionalEntries.entryLast != null &&
                    additionalEntries.entryLast.entryType == OfflineProgressReportEntry.Type.RunConnect &&
                    entryNew.entryType == OfflineProgressReportEntry.Type.RunDisconnect)
                {
                    // Time is added only when a RunDisconnect follows a RunConnect. Connect at
                    // 1000 and disconnect at 1600 adds 600, and a timestamp that goes backwards
                    // adds 0.
                    var durationSecsNext = Math.Max(0, entryNew.timeStampUtcSecs - additionalEntries.entryLast.timeStampUtcSecs);
                    additionalEntries.durationSecs += durationSecsNext;
                }
                additionalEntries.entryLast = entryNew;
            }
        }

        private void MigrateToAdditionalEntries()
        {
            //  Find the first new run past MaxNumEntries, and migrate it and all later runs into additionalEntries
            var entryStartIndex = -1;
            // The run holding the last in-limit entry (index MaxNumEntries - 1) stays in the list,
            // even if it continues past the limit.
            var runSeedPrev = entries[MaxNumEntries - 1].runSeed;
            for (var i = MaxNumEntries; i < entries.Count; ++i)
            {
                var entry = entries[i];
                if (entry.entryType == OfflineProgressReportEntry.Type.RunConnect && entry.runSeed != runSeedPrev)
                {
                    entryStartIndex = i;
                    break;
                }
            }

            if (entryStartIndex < 0)
            {
                //  Weird error - a run longer than MaxNumEntries
                //  Just wait until we also fill the last entry
                return;
            }

            // CreateRunEntries is lazy and reads entries as it iterates, so this sum and the
            // entryLast copy must come before RemoveRange.
            var runEntries = CreateRunEntries(entryStartIndex);
            foreach (var runEntry in runEntries)
            {
                ++additionalEntries.numRuns;
                additionalEntries.durationSecs += runEntry.RunDurationSecs;
            }

            additionalEntries.entryLast = entries[^1];

            entries.RemoveRange(entryStartIndex, entries.Count - entryStartIndex);
        }

        public IEnumerable<OfflineProgressRunEntry> CreateRunEntries(int entryStartIndex = 0)
        {
            OfflineProgressReportEntry entryConnect = null;
            var durationSecs = 0L;
            // The loop runs one step past the end with a null entry so that the final run is also
            // yielded.
            for (var i = entryStartIndex; i < entries.Count + 1; ++i)
            {
                var entry = i < entries.Count ? entries[i] : null;
                if (entryConnect != null)
                {
                    if (entry == null || entry.runSeed != entryConnect.runSeed)
                    {
                        //  This is the last entry in the run
                        var entryRun = new OfflineProgressRunEntry(entryConnect.runSeed, durationSecs);
                        yield return entryRun;
                        entryConnect = null;
                        durationSecs = 0;
                    }
                }

                if (entry == null)
                {
                    break;
                }

                if (entryConnect == null)
                {
                    entryConnect = entry;
                }

                // Each RunDisconnect other than the run's first entry adds the gap back to the
                // entry just before it. Example for seed 7: connect at 100, disconnect at 400,
                // connect at 1000, disconnect at 1100 gives 300 + 100 = 400. The gap from 400 to
                // 1000 is not counted, and a following seed-9 entry yields (7, 400).
                if (!ReferenceEquals(entry, entryConnect)
                    && entry.entryType == OfflineProgressReportEntry.Type.RunDisconnect)
                {
                    var durationSecsNext = Math.Max(0, entry.timeStampUtcSecs - entries[i - 1].timeStampUtcSecs);
                    durationSecs += durationSecsNext;
                }
            }
        }
    }
}
