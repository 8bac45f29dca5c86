/*
 * Sits between the application and the outside values it reads. Every RecPlayX method routes
 * through one of four cores (RecPlay, RecPlayIfChanged, RecPlayPolled, RecPlayMarker) or a
 * hand-written variant of them, and all of them share one lock, the mode and the open streams.
 * Recording builds each entry's payload in a reused memory buffer, then writes id, length and
 * payload to the file. Playback loads the whole file into memory and reads entries strictly in
 * sequence, skipping those of other streams. Calls must therefore come in the same order as when
 * recording: an entry of another type is reported and left in place, and the end of the file turns
 * the mode Off so values go live. StartRecording and StartPlaying work only from Off, and Stop
 * returns to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using LansaLix.ReplaySystem.SteamAPI;
using LansaLix.ReplaySystem.UnityScreen;
using Steamworks;
using UnityEngine;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Records everything that comes into the application from outside (time, files, network,
    /// platform, input, seeds, awaited tasks and callbacks) to a file, and plays a recording back
    /// by handing out the recorded values in the same order instead of the live ones.
    ///
    /// Each RecPlayX call is one entry: while recording it writes the value, while playing it
    /// replaces the value with the recorded one, otherwise it leaves the value alone. The "prev"
    /// forms write a changed flag and the value only when it changed since the last call.
    ///
    /// File layout: the ReplayHeader, then entries. An entry is its id bytes (see
    /// ReplayEntryTypeUtil), an int32 payload length, and the payload. The length lets a reader
    /// skip entries that are not in its stream (ReplayEntryTypeUtil.IsUsedByApp). A compressed
    /// replay is the same bytes compressed with CoreUtilShared.CompressBytes.
    /// </summary>
    public sealed class Replay
    {
        public enum Mode
        {
            Off,
            Recording,
            Playing,
        }

        /// <summary>
        /// Full: everything a client reads is played back. Simulation: only what the simulation
        /// needs (the other entries are skipped). Playback: full or simulation, whichever the file
        /// holds. ConstantInputSim: simulation, starting at the simulation given on the command
        /// line.
        /// </summary>
        public enum ClientReplayType
        {
            None,
            Full,
            Simulation,
            Playback,
            ConstantInputSim,
        }

        /// <summary>
        /// One entry found by IterateEntries: its type and where it starts.
        /// </summary>
        public sealed class ReplayFileEntryMatch
        {
            public ReplayEntryType replayEntryType;
            /// <summary>
            /// Position of the entry, counted from the first entry after the header; SetPosition
            /// takes it back.
            /// </summary>
            public long pos;
        }

        /// <summary>
        /// StartPlaying rejects headers whose version is negative or above this.
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Off, Recording or Playing; every RecPlay call checks it under threadLock.
        /// </summary>
        private Mode mode = Mode.Off;
        /// <summary>
        /// Set by Stop during playback and when playback reaches the end of the file; nothing in
        /// this class clears it again.
        /// </summary>
        private bool wasPlaying;
        /// <summary>
        /// Replaced with a fresh instance holding the header at each start; the metadata RecPlay
        /// methods fill in the rest as their entries pass.
        /// </summary>
        private ReplayMetadata metadata = new ReplayMetadata();
        private string replayFilePath = "";

        /// <summary>
        /// The playback type asked for at StartPlaying; GetPlaybackStreamType resolves Playback and
        /// ConstantInputSim to the stream actually read.
        /// </summary>
        private ClientReplayType clientReplayType = ClientReplayType.None;
        /// <summary>
        /// Reset to Full by StartRecording; TurnOffRecordingFullReplay narrows it to Simulation for
        /// the rest of the recording.
        /// </summary>
        private ClientReplayType recordClientReplayType = ClientReplayType.Full;
        /// <summary>
        /// Zero-based: 0 selects the first EnteringWorld entry.
        /// </summary>
        private int clientSimIndex;
        private bool skipIdle;
        /// <summary>
        /// Starts true, so SkipIdleFrames acts until SetIdleMode(false) is called.
        /// </summary>
        private bool idleMode = true;
        private bool paused;
        private bool suppressLogs;
        /// <summary>
        /// Called by IterateEntries every 10000 entries with the read position and the stream
        /// length.
        /// </summary>
        private Action<string> progressBar;

        // Recording.
        private FileStream writeStream;
        /// <summary>
        /// Writes to writeStream; null whenever no recording is open, which CanRecord checks.
        /// </summary>
        private BinaryWriter writer;
        /// <summary>
        /// Byte limit for the file; 0 or less means no limit.
        /// </summary>
        private int maxRecordingSize;
        /// <summary>
        /// Reused payload buffer: an entry is built here first, so its length is known before it
        /// goes to the file.
        /// </summary>
        private readonly MemoryStream entryStream = new MemoryStream();
        private readonly BinaryWriter entryWriter;

        // Playback.
        private MemoryStream readStream;
        /// <summary>
        /// Reads readStream, which holds the whole replay in memory; null when nothing is being
        /// played.
        /// </summary>
        private BinaryReader reader;
        /// <summary>
        /// Stream offset of the first entry after the header; entry positions handed out and taken
        /// back are relative to it.
        /// </summary>
        private long entriesStart;
        /// <summary>
        /// Counts out-of-sync entries since StartPlaying; only the first 10 are reported.
        /// </summary>
        private int numMismatches;

        /// <summary>
        /// Hands out ids for callbacks and awaits in call order, so the same order on playback
        /// yields the same ids.
        /// </summary>
        private readonly ReplayAsyncMethodIdProvider asyncMethodIdProvider = new ReplayAsyncMethodIdProvider();
        /// <summary>
        /// Starts at 1 and grows by one per request, per Replay instance.
        /// </summary>
        private int nextFxControllerId = 1;
        /// <summary>
        /// The last RTT estimate handed out, so RecPlayUdpClientEstimatedRtt can tell a new value
        /// from a repeated one.
        /// </summary>
        private int udpClientEstimatedRttPrev;
        /// <summary>
        /// Serialises mode changes and all entry reads and writes, so an entry from one thread
        /// never interleaves with one from another.
        /// </summary>
        private readonly object threadLock = new object();

        public Replay()
        {
            // The entry writer wraps the reused buffer once, for the life of the Replay.
            entryWriter = new BinaryWriter(entryStream);
        }

        #region State
        public Mode GetMode()
        {
            return mode;
        }

        public bool IsOff()
        {
            return mode == Mode.Off;
        }

        public bool IsPlaying()
        {
            return mode == Mode.Playing;
        }

        /// <summary>
        /// True once a playback has ended, so errors after it are not taken for live ones.
        /// </summary>
        public bool WasPlaying()
        {
            return wasPlaying;
        }

        /// <summary>
        /// Playing back with every outside value coming from the file: servers always, clients
        /// unless they re-run only the simulation. Code checks this to skip live side effects.
        /// </summary>
        public bool IsPlayingFull()
        {
            // Example: a server playback returns true whatever clientReplayType is. A client
            // playing a file whose recording turned full replay off right away gets Simulation
            // from GetPlaybackStreamType and returns false.
            return mode == Mode.Playing && (!IsClient() || GetPlaybackStreamType() == ClientReplayType.Full);
        }

        public bool IsPlayingClientFull()
        {
            return mode == Mode.Playing && IsClient() && GetPlaybackStreamType() == ClientReplayType.Full;
        }

        public bool IsPlayingClientSimulation()
        {
            return mode == Mode.Playing && IsClient() && GetPlaybackStreamType() == ClientReplayType.Simulation;
        }

        public bool IsPlayingServer()
        {
            // Servers are told apart by the header's app type, read at StartPlaying.
            return mode == Mode.Playing && metadata.Header.AppType.IsServer();
        }

        public bool IsRecordingFull()
        {
            // False once TurnOffRecordingFullReplay has run.
            return mode == Mode.Recording && recordClientReplayType == ClientReplayType.Full;
        }

        public bool IsCurrentVersion()
        {
            return metadata.Header.Version == CurrentVersion;
        }

        public ReplayMetadata GetMetadataCopy()
        {
            return metadata.Copy();
        }

        public string GetReplayFilePath()
        {
            return replayFilePath;
        }

        public string GetStatusDesc()
        {
            switch (mode)
            {
                case Mode.Recording:
                    return $"Recording {metadata.Header.AppType} to {replayFilePath}";
                case Mode.Playing:
                    return $"Playing {replayFilePath} ({clientReplayType})";
                default:
                    return "Off";
            }
        }

        /// <summary>
        /// Text shown on screen during playback; empty otherwise.
        /// </summary>
        public string GetRuntimeDisplay()
        {
            if (mode != Mode.Playing || readStream == null)
            {
                return "";
            }

            // Counts bytes consumed over the whole file, header included: position 2500 of 10000
            // shows 25%. An empty stream shows 100.
            var percent = readStream.Length > 0 ? (int)(100 * readStream.Position / readStream.Length) : 100;
            return $"REPLAY {percent}%";
        }

        /// <summary>
        /// While paused nothing is recorded or played back: values pass through live.
        /// </summary>
        public void SetPaused(bool setPaused)
        {
            // CanRecord and CanPlay both return false while paused, so entries are neither written
            // nor consumed and the playback position stays where it is.
            paused = setPaused;
        }

        /// <summary>
        /// Read only by SkipIdleFrames.
        /// </summary>
        public void SetIdleMode(bool setIdleMode)
        {
            idleMode = setIdleMode;
        }

        public void ReplayAssert(bool exprTrue, string message = "")
        {
            if (!exprTrue)
            {
                // Logs an error and goes on; it never throws, and the log options reduce repeated
                // messages.
                Log.Error(LogGroups.Replay, "Replay assert: " + message, LogOptions.ReduceDuplicates);
            }
        }

        public int GetNewFxControllerId()
        {
            // Post-increment, so the first call returns 1.
            return nextFxControllerId++;
        }

        public ReplayAsyncMethodId GetNewCallbackId()
        {
            return asyncMethodIdProvider.GetNextId(ReplayAsyncMethodType.Callback);
        }

        public ReplayAsyncMethodId GetNewAwaitId()
        {
            return asyncMethodIdProvider.GetNextId(ReplayAsyncMethodType.Await);
        }

        private bool IsClient()
        {
            return metadata.Header.AppType.IsClient();
        }

        /// <summary>
        /// The stream a client playback reads: Playback takes what the file holds,
        /// ConstantInputSim re-runs the simulation.
        /// </summary>
        private ClientReplayType GetPlaybackStreamType()
        {
            switch (clientReplayType)
            {
                case ClientReplayType.Playback:
                    // IsFullReplayDisabledRightAway is set by ReadFullReplayPreferenceAhead during
                    // StartPlaying, so this answer is fixed before the first entry plays. None,
                    // Full and Simulation pass through unchanged.
                    return metadata.IsFullReplayDisabledRightAway ? ClientReplayType.Simulation : ClientReplayType.Full;
                case ClientReplayType.ConstantInputSim:
                    return ClientReplayType.Simulation;
                default:
                    return clientReplayType;
            }
        }
        #endregion

        #region Recording and playback control
        public void StartRecording(string setReplayFilePath, ReplayHeader header, int setMaxRecordingSize)
        {
            // Ignored unless Off, so a running recording or playback is never replaced.
            if (mode != Mode.Off)
            {
                return;
            }

            try
            {
                // Creates the folder of the target file first; FileMode.Create then replaces any
                // file already there.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(setReplayFilePath)));
                // FileShare.Read lets CreateCompressedCopy open the same file for reading while
                // this stream stays open.
                writeStream = new FileStream(setReplayFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                writer = new BinaryWriter(writeStream);
                // The header is the first thing in the file, and entries follow it.
                header.WriteToReplay(writer);
            }
            catch (Exception e)
            {
                // On failure the partly opened streams are closed, none of the state below is set
                // and the mode stays Off; the error is only logged.
                Log.Warning(LogGroups.Replay, $"Replay: could not start recording to {setReplayFilePath}: {e.Message}");
                CloseStreams();
                return;
            }

            replayFilePath = setReplayFilePath;
            maxRecordingSize = setMaxRecordingSize;
            metadata = new ReplayMetadata { Header = header };
            recordClientReplayType = ClientReplayType.Full;
            // With the previous RTT at 0, the first nonzero estimate counts as new.
            udpClientEstimatedRttPrev = 0;
            mode = Mode.Recording;
        }

        /// <summary>
        /// Opens a replay for playback. isTool opens it only to read it (metadata, iteration),
        /// headerOnly stops after the header, which is enough to learn whether the file opens with
        /// the given compression. On any failure the mode stays Off.
        /// </summary>
        public void StartPlaying(string setReplayFilePath, ClientReplayType setClientReplayType, int setClientSimIndex, bool setSkipIdle,
            bool isTool, bool headerOnly, bool setIsCompressed, bool setSuppressLogs, Action<string> setProgressBar)
        {
            // Ignored unless Off, as with StartRecording.
            if (mode != Mode.Off)
            {
                return;
            }

            suppressLogs = setSuppressLogs;
            try
            {
                // The whole file is read into memory, so playback can seek freely within it.
                var fileBytes = System.IO.File.ReadAllBytes(setReplayFilePath);
                // Compression is not detected from the bytes; the caller states it, and a wrong
                // setting ends in the catch below.
                var bytes = setIsCompressed ? CoreUtilShared.DecompressBytes(fileBytes) : fileBytes;
                readStream = new MemoryStream(bytes, false);
                reader = new BinaryReader(readStream);
                var header = new ReplayHeader();
                header.ReadFromReplay(reader);
                // An undefined app type, or a version outside 0..CurrentVersion, means the bytes
                // are not a replay this code reads; throwing sends them to the same cleanup as an
                // I/O error.
                if (!Enum.IsDefined(typeof(ReplayAppType), header.AppType) || header.Version < 0 || header.Version > CurrentVersion)
                {
                    throw new InvalidDataException($"Not a replay: version {header.Version}, app type {header.AppType}");
                }

                // Taken right after the header, so entry positions count from the first entry.
                entriesStart = readStream.Position;
                metadata = new ReplayMetadata { Header = header };
            }
            catch (Exception e)
            {
                if (!suppressLogs)
                {
                    Log.Warning(LogGroups.Replay, $"Replay: could not play {setReplayFilePath}: {e.Message}");
                }

                CloseStreams();
                return;
            }

            replayFilePath = setReplayFilePath;
            clientReplayType = setClientReplayType;
            clientSimIndex = setClientSimIndex;
            skipIdle = setSkipIdle;
            progressBar = setProgressBar;
            numMismatches = 0;
            udpClientEstimatedRttPrev = 0;
            // Playing is set for tool and header-only opens too, so the caller must call Stop to
            // close the stream.
            mode = Mode.Playing;

            if (!isTool && !headerOnly)
            {
                // Playback type depends on whether the recording turned full replay off, so that
                // entry is looked up before anything plays.
                ReadFullReplayPreferenceAhead();
                Log.Info(LogGroups.Replay, "Replay: " + GetStatusDesc());
            }
        }

        public void Stop()
        {
            // Works in any mode: it closes whatever is open and leaves the mode Off.
            lock (threadLock)
            {
                if (mode == Mode.Playing)
                {
                    wasPlaying = true;
                }

                CloseStreams();
                mode = Mode.Off;
            }
        }

        public void OnShutdown()
        {
            Stop();
        }

        public void Flush()
        {
            lock (threadLock)
            {
                writer?.Flush();
                // Flush(true) also asks the operating system to write its buffers to disk, not
                // just the stream's own.
                writeStream?.Flush(true);
            }
        }

        /// <summary>
        /// The recording so far, compressed, for upload.
        /// </summary>
        public byte[] CreateCompressedCopy()
        {
            // Flushes first, so the copy holds every entry written so far.
            Flush();
            // Opened as a second reader with FileShare.ReadWrite, since the recording stream still
            // has the file open for writing; the copy includes the header.
            using (var fileStream = new FileStream(replayFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return CoreUtilShared.CompressBytes(CoreUtilShared.CopyStreamToByteArray(fileStream));
            }
        }

        /// <summary>
        /// From here on a client records only the simulation stream.
        /// </summary>
        public void TurnOffRecordingFullReplay()
        {
            // Takes effect on the next entry: CanRecord then drops entry types that the simulation
            // stream does not use.
            recordClientReplayType = ClientReplayType.Simulation;
        }

        public void SetPosition(long pos)
        {
            if (readStream != null)
            {
                // pos is relative to the first entry, as IterateEntries reports it; nothing checks
                // that it points at the start of an entry.
                readStream.Position = entriesStart + pos;
            }
        }

        /// <summary>
        /// Every entry from the current position on, without reading the payloads.
        /// </summary>
        public IEnumerable<ReplayFileEntryMatch> IterateEntries()
        {
            // Lazy: the stream moves as the caller enumerates and stays wherever enumeration
            // stopped, so callers that need their place back save and restore the position
            // themselves.
            long count = 0;
            while (readStream != null && readStream.Position < readStream.Length)
            {
                // Taken before the header is read, so SetPosition with this value lands on the
                // entry's id bytes.
                var pos = readStream.Position;
                // A truncated or unreadable header ends the iteration quietly.
                if (!TryReadEntryHeader(out var entryType, out var length))
                {
                    yield break;
                }

                // Skips the payload by its length without reading it.
                readStream.Position += length;
                if (progressBar != null && (++count % 10000) == 0)
                {
                    progressBar($"{readStream.Position} / {readStream.Length}");
                }

                yield return new ReplayFileEntryMatch { replayEntryType = entryType, pos = pos - entriesStart };
            }
        }

        /// <summary>
        /// With ConstantInputSim, skips to the simulation chosen on the command line: the entry
        /// where the client entered the world for the (clientSimIndex + 1)th time.
        /// </summary>
        public void AdvanceToSimulation()
        {
            if (mode != Mode.Playing || clientReplayType != ClientReplayType.ConstantInputSim)
            {
                return;
            }

            // Saved so that a failed search leaves playback where it was.
            var startPos = readStream.Position;
            var numFound = 0;
            foreach (var entry in IterateEntries())
            {
                if (entry.replayEntryType == ReplayEntryType.EnteringWorld)
                {
                    // Example: with clientSimIndex 2, the first two EnteringWorld entries are
                    // counted past and the third is chosen. The position is set to the start of
                    // that entry, so the client's next RecPlayEnteringWorld plays it.
                    if (numFound == clientSimIndex)
                    {
                        SetPosition(entry.pos);
                        Log.Info(LogGroups.Replay, $"Replay: advanced to simulation {clientSimIndex}");
                        return;
                    }

                    numFound++;
                }
            }

            // No match: the error is logged and the position restored.
            ReplayAssert(false, $"AdvanceToSimulation: the replay has {numFound} simulations, index {clientSimIndex} not found");
            readStream.Position = startPos;
        }

        /// <summary>
        /// With -skipIdle, a server playing back while idle skips the frames recorded while it
        /// waited for a game.
        /// </summary>
        public void SkipIdleFrames()
        {
            // Runs only for a playback started with skipIdle while idle mode is on.
            if (mode != Mode.Playing || !skipIdle || !idleMode)
            {
                return;
            }

            lock (threadLock)
            {
                // Consumes the ServerUpdate markers that come next in this stream, stopping at the
                // first other entry or at the end. Peeking first keeps a different entry from
                // counting as a mismatch, and keeps the end of the file from ending playback here.
                while (PeekEntry(ReplayEntryType.ServerUpdate))
                {
                    TryPlayEntry(ReplayEntryType.ServerUpdate);
                }
            }
        }

        private void ReadFullReplayPreferenceAhead()
        {
            // Reads ahead from the first entry and puts the position back at the end, so playback
            // still starts at the first entry.
            var startPos = readStream.Position;
            foreach (var entry in IterateEntries())
            {
                if (entry.replayEntryType == ReplayEntryType.FullReplayPreference)
                {
                    // Goes back to the entry's start and rereads its header so the reader sits at
                    // the payload, whose first byte is the isRecordingFull flag written by
                    // RecPlayFullReplayPreference.
                    readStream.Position = entriesStart + entry.pos;
                    if (TryReadEntryHeader(out _, out _))
                    {
                        metadata.IsFullReplayDisabledRightAway = !reader.ReadBoolean();
                    }

                    break;
                }

                // The preference counts only if it comes before the first EnteringWorld. Past that
                // the search stops, and the flag keeps the value the fresh metadata gave it.
                if (entry.replayEntryType == ReplayEntryType.EnteringWorld)
                {
                    break;
                }
            }

            readStream.Position = startPos;
        }

        private void CloseStreams()
        {
            // Flushes before disposing so buffered bytes reach the file. Setting the fields to
            // null makes CanRecord and CanPlay see that nothing is open. Changing the mode is left
            // to the caller.
            writer?.Flush();
            writer?.Dispose();
            writeStream?.Dispose();
            writer = null;
            writeStream = null;
            reader?.Dispose();
            readStream?.Dispose();
            reader = null;
            readStream = null;
        }
        #endregion

        #region Entries
        private bool CanRecord(ReplayEntryType type)
        {
            // IsUsedByApp filters by app type, mode and stream: an entry type outside the current
            // stream is neither written nor read, so its value passes through live.
            return mode == Mode.Recording && !paused && writer != null &&
                   type.IsUsedByApp(metadata.Header.AppType, Mode.Recording, recordClientReplayType);
        }

        private bool CanPlay(ReplayEntryType type)
        {
            return mode == Mode.Playing && !paused && reader != null &&
                   type.IsUsedByApp(metadata.Header.AppType, Mode.Playing, GetPlaybackStreamType());
        }

        private BinaryWriter BeginEntry()
        {
            // Empties the shared buffer but keeps its capacity; the returned writer is valid only
            // until EndEntry and only under threadLock.
            entryStream.SetLength(0);
            return entryWriter;
        }

        /// <summary>
        /// Writes the entry built since BeginEntry. Past the size limit recording stops, so a
        /// long session cannot fill the disk.
        /// </summary>
        private void EndEntry(ReplayEntryType type)
        {
            // Makes sure every payload byte the writer holds is in entryStream before its length
            // is taken.
            entryWriter.Flush();
            var numIdBytes = type.GetIdNumBytes();
            // The id takes GetIdNumBytes bytes; TryReadEntryHeader reads either one byte or four.
            for (var i = 0; i < numIdBytes; ++i)
            {
                writer.Write(type.GetIdIthByte(i));
            }

            writer.Write((int)entryStream.Length);
            // GetBuffer gives the backing array without a copy; it can be longer than the payload,
            // so only Length bytes are written.
            writer.Write(entryStream.GetBuffer(), 0, (int)entryStream.Length);

            // The limit is checked after the entry is written, so the file may end somewhat past
            // it. Once it is exceeded, recording ends with the mode Off and all later calls pass
            // live values.
            if (maxRecordingSize > 0 && writeStream.Length + entryStream.Length > maxRecordingSize)
            {
                Log.Warning(LogGroups.Replay, $"Replay: recording reached {maxRecordingSize} bytes and stops: {replayFilePath}");
                CloseStreams();
                mode = Mode.Off;
            }
        }

        /// <summary>
        /// Reads an entry's id and payload length. False at the end or on bytes that are no id.
        /// </summary>
        private bool TryReadEntryHeader(out ReplayEntryType entryType, out int length)
        {
            entryType = default;
            length = 0;
            // Fewer than 5 bytes cannot hold even a one-byte id and the int32 length.
            if (readStream.Length - readStream.Position < 5)
            {
                return false;
            }

            var firstByte = reader.ReadByte();
            var found = false;
            // A first byte that can start a four-byte id is tried as one when at least 7 more
            // bytes remain: three id bytes and the length.
            if (ReplayEntryTypeUtil.replayEntryStartingBytes.TryGetValue(firstByte, out var candidates) && readStream.Length - readStream.Position >= 7)
            {
                var pos = readStream.Position;
                var b1 = reader.ReadByte();
                var b2 = reader.ReadByte();
                var b3 = reader.ReadByte();
                foreach (var candidate in candidates)
                {
                    if (candidate.GetIdIthByte(1) == b1 && candidate.GetIdIthByte(2) == b2 && candidate.GetIdIthByte(3) == b3)
                    {
                        entryType = candidate;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // No four-byte id matched: go back to just after the first byte and try it as
                    // a one-byte id.
                    readStream.Position = pos;
                }
            }

            // A one-byte id is the entry type's own value; it must be a known type that does not
            // use a large id.
            if (!found && firstByte < ReplayEntryTypeUtil.valuesCache.Count && !((ReplayEntryType)firstByte).UsesLargeId())
            {
                entryType = (ReplayEntryType)firstByte;
                found = true;
            }

            if (!found)
            {
                return false;
            }

            length = reader.ReadInt32();
            // A negative length, or one past the end of the data, counts as unreadable. The stream
            // has already moved past the header by then; callers that must not consume anything
            // restore the position themselves.
            return length >= 0 && length <= readStream.Length - readStream.Position;
        }

        /// <summary>
        /// Positions the reader at the payload of the next entry of this app's stream if it has
        /// the given type. Entries of other streams are skipped. Another type there is a replay
        /// error: it is reported and nothing is consumed. At the end of the recording playback
        /// stops and the application goes on live.
        /// </summary>
        private bool TryPlayEntry(ReplayEntryType type)
        {
            if (!CanPlay(type))
            {
                return false;
            }

            while (true)
            {
                // Kept so that a mismatched entry can be left in place for the call that expects
                // it.
                var entryPos = readStream.Position;
                if (!TryReadEntryHeader(out var entryType, out var length))
                {
                    // End of file or unreadable bytes end the playback: the mode goes Off and
                    // every later call uses live values.
                    OnPlaybackEnd();
                    return false;
                }

                // Entries that belong to another app type or stream are skipped by their length.
                if (!entryType.IsUsedByApp(metadata.Header.AppType, Mode.Playing, GetPlaybackStreamType()))
                {
                    readStream.Position += length;
                    continue;
                }

                if (entryType != type)
                {
                    readStream.Position = entryPos;
                    // Only the first 10 mismatches are logged; later ones still return false
                    // without consuming the entry.
                    if (numMismatches++ < 10)
                    {
                        ReplayAssert(false, $"Replay out of sync: expected {type}, found {entryType} at {entryPos - entriesStart}");
                    }

                    return false;
                }

                // The reader now sits at the start of the payload. The caller must read all of it,
                // since the next header is read from wherever the caller stops, not from the
                // stored length.
                return true;
            }
        }

        /// <summary>
        /// Whether the next entry of this app's stream has the given type; consumes nothing.
        /// </summary>
        private bool PeekEntry(ReplayEntryType type)
        {
            if (!CanPlay(type))
            {
                return false;
            }

            // Every step here is undone by restoring the position; unlike TryPlayEntry, the end of
            // the file does not end playback.
            var startPos = readStream.Position;
            var result = false;
            while (TryReadEntryHeader(out var entryType, out var length))
            {
                if (!entryType.IsUsedByApp(metadata.Header.AppType, Mode.Playing, GetPlaybackStreamType()))
                {
                    readStream.Position += length;
                    continue;
                }

                result = entryType == type;
                break;
            }

            readStream.Position = startPos;
            return result;
        }

        private void OnPlaybackEnd()
        {
            if (!suppressLogs)
            {
                Log.Info(LogGroups.Replay, $"Replay: end of {replayFilePath}, going on live");
            }

            // Reached only from TryPlayEntry, whose callers hold threadLock, so the state change
            // cannot interleave with another entry.
            wasPlaying = true;
            CloseStreams();
            mode = Mode.Off;
        }

        /// <summary>
        /// The core of every RecPlay call with one value.
        /// </summary>
        private void RecPlay<T>(ReplayEntryType type, ref T value)
        {
            lock (threadLock)
            {
                // Recording is checked first; when neither recording nor playing applies, the
                // value is left as it came in.
                if (CanRecord(type))
                {
                    WriteValue(BeginEntry(), typeof(T), value);
                    EndEntry(type);
                }
                else if (TryPlayEntry(type))
                {
                    // value is passed as the existing object, so IReplayEntry and data-class
                    // values are read into the caller's object when there is one.
                    value = (T)ReadValue(reader, typeof(T), value);
                }
            }
        }

        /// <summary>
        /// Like RecPlay, but the value is written only when it differs from prev; after the call
        /// prev holds the value handed out.
        /// </summary>
        private void RecPlayIfChanged<T>(ReplayEntryType type, ref T value, ref T prev)
        {
            lock (threadLock)
            {
                if (CanRecord(type))
                {
                    // Compared with the type's default equality: Equals where a class overrides
                    // it, otherwise reference identity.
                    var changed = !EqualityComparer<T>.Default.Equals(value, prev);
                    var entry = BeginEntry();
                    // Payload: a changed flag, then the value only if it changed.
                    entry.Write(changed);
                    if (changed)
                    {
                        WriteValue(entry, typeof(T), value);
                    }

                    EndEntry(type);
                    // Example: delta times 0.016, 0.016, 0.02, with prev starting at 0, write
                    // [true 0.016], [false], [true 0.02], and playback hands out 0.016, 0.016,
                    // 0.02. prev must start at the same value on both runs for an unchanged first
                    // entry to replay the same.
                    prev = value;
                }
                else if (TryPlayEntry(type))
                {
                    if (reader.ReadBoolean())
                    {
                        prev = (T)ReadValue(reader, typeof(T), value);
                    }

                    // Unchanged entries hand out prev, so the caller must keep prev between calls.
                    value = prev;
                }
            }
        }

        /// <summary>
        /// For a value polled every frame that is new only now and then (a received packet, a
        /// changed estimate): only a new value is written, and a poll plays the next entry only
        /// when it is the next one of the stream, else it gets noValue. So polls need not fall on
        /// the same frames as when recording, only in the same order as the other entries.
        /// </summary>
        private void RecPlayPolled<T>(ReplayEntryType type, ref T value, bool isNew, T noValue)
        {
            lock (threadLock)
            {
                if (CanRecord(type))
                {
                    // A poll without a new value writes nothing.
                    if (isNew)
                    {
                        WriteValue(BeginEntry(), typeof(T), value);
                        EndEntry(type);
                    }
                }
                else if (CanPlay(type))
                {
                    // Peeking first means a poll whose entry is not next gets noValue without a
                    // mismatch report. Example: packets received on frames 3 and 7 give two
                    // entries; on playback every poll gets null until one of those entries is the
                    // next in the stream.
                    value = PeekEntry(type) && TryPlayEntry(type) ? (T)ReadValue(reader, typeof(T), value) : noValue;
                }
            }
        }

        /// <summary>
        /// An entry that carries no value, only its place in the order of events.
        /// </summary>
        private bool RecPlayMarker(ReplayEntryType type)
        {
            lock (threadLock)
            {
                if (CanRecord(type))
                {
                    // The payload is empty, so only the id and a zero length go to the file.
                    BeginEntry();
                    EndEntry(type);
                    return true;
                }

                // True when the marker was recorded or played; false when off, paused, filtered
                // out or out of sync. RecPlayEnteringWorld counts only on true.
                return TryPlayEntry(type);
            }
        }

        /// <summary>
        /// Writes values of the types the callers hand in: primitives, enums, strings, arrays,
        /// times, IReplayEntry, and plain data classes field by field. Reference types start with
        /// a not-null flag.
        /// </summary>
        private static void WriteValue(BinaryWriter w, Type type, object value)
        {
            if (type.IsEnum)
            {
                // Enums always take 8 bytes, whatever their underlying type.
                w.Write(Convert.ToInt64(value));
            }
            else if (type == typeof(bool)) w.Write((bool)value);
            else if (type == typeof(byte)) w.Write((byte)value);
            else if (type == typeof(sbyte)) w.Write((sbyte)value);
            else if (type == typeof(short)) w.Write((short)value);
            else if (type == typeof(ushort)) w.Write((ushort)value);
            else if (type == typeof(int)) w.Write((int)value);
            else if (type == typeof(uint)) w.Write((uint)value);
            else if (type == typeof(long)) w.Write((long)value);
            else if (type == typeof(ulong)) w.Write((ulong)value);
            else if (type == typeof(float)) w.Write((float)value);
            else if (type == typeof(double)) w.Write((double)value);
            else if (type == typeof(char)) w.Write((char)value);
            else if (type == typeof(DateTime)) w.Write(((DateTime)value).ToBinary());
            else if (type == typeof(TimeSpan)) w.Write(((TimeSpan)value).Ticks);
            else if (type == typeof(DateTimeOffset))
            {
                // Local ticks and offset ticks are written separately, so ReadValue rebuilds both.
                w.Write(((DateTimeOffset)value).Ticks);
                w.Write(((DateTimeOffset)value).Offset.Ticks);
            }
            else if (type == typeof(ReplayCallback.UnusedParam))
            {
            }
            else
            {
                // Everything not handled above, reference types and other structs alike, starts
                // with a not-null flag; for a struct the flag is always true.
                w.Write(value != null);
                if (value == null)
                {
                    return;
                }

                if (type == typeof(string))
                {
                    w.Write((string)value);
                }
                else if (value is IReplayEntry replayEntry)
                {
                    // A value that implements IReplayEntry writes itself; this is checked before
                    // arrays and fields.
                    replayEntry.WriteToReplay(w);
                }
                else if (type.IsArray)
                {
                    var array = (Array)value;
                    var elemType = type.GetElementType();
                    // Arrays are written as their length, then their elements; byte arrays go out
                    // as one raw block.
                    w.Write(array.Length);
                    if (elemType == typeof(byte))
                    {
                        w.Write((byte[])array);
                    }
                    else
                    {
                        foreach (var elem in array)
                        {
                            WriteValue(w, elemType, elem);
                        }
                    }
                }
                else
                {
                    // Any other type is written field by field, recursively, in the order
                    // GetDataFields gives.
                    foreach (var field in GetDataFields(type))
                    {
                        WriteValue(w, field.FieldType, field.GetValue(value));
                    }
                }
            }
        }

        /// <summary>
        /// Reads what WriteValue wrote. An IReplayEntry reads into the existing object when there
        /// is one, so wrappers without a parameterless constructor work.
        /// </summary>
        private static object ReadValue(BinaryReader r, Type type, object existing)
        {
            // Must mirror WriteValue case for case and in the same order, or every later value and
            // entry is misread.
            if (type.IsEnum)
            {
                return Enum.ToObject(type, r.ReadInt64());
            }
            if (type == typeof(bool)) return r.ReadBoolean();
            if (type == typeof(byte)) return r.ReadByte();
            if (type == typeof(sbyte)) return r.ReadSByte();
            if (type == typeof(short)) return r.ReadInt16();
            if (type == typeof(ushort)) return r.ReadUInt16();
            if (type == typeof(int)) return r.ReadInt32();
            if (type == typeof(uint)) return r.ReadUInt32();
            if (type == typeof(long)) return r.ReadInt64();
            if (type == typeof(ulong)) return r.ReadUInt64();
            if (type == typeof(float)) return r.ReadSingle();
            if (type == typeof(double)) return r.ReadDouble();
            if (type == typeof(char)) return r.ReadChar();
            if (type == typeof(DateTime)) return DateTime.FromBinary(r.ReadInt64());
            if (type == typeof(TimeSpan)) return new TimeSpan(r.ReadInt64());
            if (type == typeof(DateTimeOffset))
            {
                var ticks = r.ReadInt64();
                return new DateTimeOffset(ticks, new TimeSpan(r.ReadInt64()));
            }
            if (type == typeof(ReplayCallback.UnusedParam))
            {
                // Nothing was written for it, so the caller's value is handed back.
                return existing;
            }

            // Every type below was written with a not-null flag first.
            if (!r.ReadBoolean())
            {
                return null;
            }

            if (type == typeof(string))
            {
                return r.ReadString();
            }

            if (type.IsArray)
            {
                var length = r.ReadInt32();
                var elemType = type.GetElementType();
                if (elemType == typeof(byte))
                {
                    return r.ReadBytes(length);
                }

                var array = Array.CreateInstance(elemType, length);
                for (var i = 0; i < length; ++i)
                {
                    // Array elements are read with no existing object, so each is created anew.
                    array.SetValue(ReadValue(r, elemType, null), i);
                }

                return array;
            }

            // The caller's object is reused when there is one; otherwise a new one is made.
            var obj = existing ?? CreateInstance(type);
            if (obj is IReplayEntry replayEntry)
            {
                replayEntry.ReadFromReplay(r);
                return replayEntry;
            }

            foreach (var field in GetDataFields(type))
            {
                // Each field's current value is passed as the existing object, so nested objects
                // are filled in place too.
                field.SetValue(obj, ReadValue(r, field.FieldType, field.GetValue(obj)));
            }

            return obj;
        }

        private static object CreateInstance(Type type)
        {
            try
            {
                // true lets a non-public parameterless constructor be used.
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                // With no parameterless constructor, the object is made without running any
                // constructor or field initialisers; ReadValue then fills it.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>
        /// Instance fields in declaration order, so writer and reader agree.
        /// </summary>
        private static IEnumerable<FieldInfo> GetDataFields(Type type)
        {
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // MetadataToken follows declaration order within a type, while GetFields itself
            // promises no order. Private fields of base classes are not returned, so they are
            // neither written nor read.
            Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
            return fields;
        }
        #endregion

        #region Exceptions, awaits and callbacks
        public void RecordException(Exception exception)
        {
            // A null exception records nothing.
            if (exception == null)
            {
                return;
            }

            lock (threadLock)
            {
                if (CanRecord(ReplayEntryType.Exception))
                {
                    var entry = BeginEntry();
                    var replayEntry = ReplayEntryExceptionBase.Create(exception);
                    // The flag tells TryPlayException which wrapper class reads the rest of the
                    // payload.
                    entry.Write(replayEntry is ReplayEntryWebSocketException);
                    replayEntry.WriteToReplay(entry);
                    EndEntry(ReplayEntryType.Exception);
                }
            }
        }

        public void RecordException<T>(TaskOrTaskRet<T> task)
        {
            if (task.IsFaulted)
            {
                // Prefers the inner exception over the task's AggregateException wrapper; only
                // faulted tasks record anything.
                RecordException(task.Exception?.InnerException ?? task.Exception);
            }
        }

        /// <summary>
        /// Throws the exception recorded at this point, if the recording has one here.
        /// </summary>
        public void PlayException()
        {
            // Returns normally when no exception entry is next.
            var exception = TryPlayException();
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Replaces the task with a faulted one when the recording has an exception here.
        /// </summary>
        public void PlayException<T>(ref TaskOrTaskRet<T> task)
        {
            var exception = TryPlayException();
            if (exception != null)
            {
                // Keeps the task's shape: a task with a result becomes a faulted Task<T>, one
                // without a result becomes a faulted Task.
                task = task.HasRet
                    ? new TaskOrTaskRet<T>(Task.FromException<T>(exception))
                    : new TaskOrTaskRet<T>(Task.FromException(exception), default);
            }
        }

        /// <summary>
        /// Records an exception that happened, or on playback hands out the one recorded here
        /// (null when there was none).
        /// </summary>
        public void RecPlayException(ref Exception exception)
        {
            // During playback the live exception is replaced by the recorded one, or by null where
            // none was recorded. In other modes it is recorded, which does nothing while Off.
            if (mode == Mode.Playing)
            {
                exception = TryPlayException();
            }
            else
            {
                RecordException(exception);
            }
        }

        private Exception TryPlayException()
        {
            lock (threadLock)
            {
                // Peeking first makes a missing exception a plain null result instead of an
                // out-of-sync report.
                if (!PeekEntry(ReplayEntryType.Exception) || !TryPlayEntry(ReplayEntryType.Exception))
                {
                    return null;
                }

                var isWebSocket = reader.ReadBoolean();
                // The wrapper starts empty and is filled by ReadFromReplay.
                ReplayEntryExceptionBase replayEntry = isWebSocket
                    ? new ReplayEntryWebSocketException(null)
                    : new ReplayEntryException(null);
                replayEntry.ReadFromReplay(reader);
                return replayEntry.Exception;
            }
        }

        public void RecPlayTaskCancelled(ref bool isCancelled)
        {
            RecPlay(ReplayEntryType.TaskCancelled, ref isCancelled);
        }

        public void RecPlayRegisterAwait(ref ReplayAsyncMethodId replayAwaitId)
        {
            RecPlay(ReplayEntryType.RegisterAwait, ref replayAwaitId);
        }

        public void RecPlaySyncContextActionToInvoke(ref ReplayAsyncMethodId asyncMethodId)
        {
            RecPlay(ReplayEntryType.SyncContextActionToInvoke, ref asyncMethodId);
        }

        public void RecPlayReplayCallbackToInvoke(ref ReplayAsyncMethodId asyncMethodId)
        {
            RecPlay(ReplayEntryType.ReplayCallbackToInvoke, ref asyncMethodId);
        }

        public void RecordCallbackParams<TParam1, TParam2, TParam3, TParam4>(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            lock (threadLock)
            {
                // The four parameters are written in order; UnusedParam slots write nothing, so
                // callbacks with fewer parameters add no bytes for the rest.
                if (CanRecord(ReplayEntryType.CallbackParams))
                {
                    var entry = BeginEntry();
                    WriteValue(entry, typeof(TParam1), param1);
                    WriteValue(entry, typeof(TParam2), param2);
                    WriteValue(entry, typeof(TParam3), param3);
                    WriteValue(entry, typeof(TParam4), param4);
                    EndEntry(ReplayEntryType.CallbackParams);
                }
            }
        }

        /// <summary>
        /// False when the recording has no parameters here; the callback is then skipped.
        /// </summary>
        public bool PlayCallbackParams<TParam1, TParam2, TParam3, TParam4>(out TParam1 param1, out TParam2 param2, out TParam3 param3, out TParam4 param4)
        {
            param1 = default;
            param2 = default;
            param3 = default;
            param4 = default;
            lock (threadLock)
            {
                // Unlike exceptions this does not peek, so a different entry here is reported as
                // out of sync.
                if (!TryPlayEntry(ReplayEntryType.CallbackParams))
                {
                    return false;
                }

                // Read with no existing object, so each parameter is built fresh from the payload.
                param1 = (TParam1)ReadValue(reader, typeof(TParam1), null);
                param2 = (TParam2)ReadValue(reader, typeof(TParam2), null);
                param3 = (TParam3)ReadValue(reader, typeof(TParam3), null);
                param4 = (TParam4)ReadValue(reader, typeof(TParam4), null);
                return true;
            }
        }
        #endregion

        #region Metadata
        public void RecPlayBuildNumber(ref string buildNumber)
        {
            RecPlay(ReplayEntryType.BuildNumber, ref buildNumber);
            // The metadata takes whatever value is handed out, live or played, in every mode.
            metadata.BuildNumber = buildNumber;
        }

        public void RecPlayCommitHash(ref string commitHash)
        {
            RecPlay(ReplayEntryType.CommitHash, ref commitHash);
            metadata.CommitHash = commitHash;
        }

        /// <summary>
        /// The name of the log file written while recording, to find it beside the replay.
        /// </summary>
        public void RecPlayLogName()
        {
            // Only the file name is kept, without its folder; an unset log path gives an empty
            // name.
            var logFileName = Path.GetFileName(Log.LogPath ?? "") ?? "";
            RecPlay(ReplayEntryType.LogFileName, ref logFileName);
            metadata.LogFileName = logFileName;
        }

        public void RecPlayEnteringWorld()
        {
            // Counts only entries that were actually recorded or played.
            if (RecPlayMarker(ReplayEntryType.EnteringWorld))
            {
                metadata.NumClientEnterWorlds++;
            }
        }

        public void RecPlayFullReplayPreference(bool isRecordingFull)
        {
            RecPlay(ReplayEntryType.FullReplayPreference, ref isRecordingFull);
            // StartPlaying already set this flag ahead of time; here it is set again when the
            // entry itself plays.
            metadata.IsFullReplayDisabledRightAway = !isRecordingFull;
        }

        public void RecPlayCmdLineArgs(CommandLineArgs cmdLineArgs)
        {
            // cmdLineArgs is not passed back by ref, so playback reaches the caller only through
            // the fields ReadValue fills in the passed instance.
            RecPlay(ReplayEntryType.CmdLineArgs, ref cmdLineArgs);
        }

        public void RecPlaySeed(ref int seed)
        {
            RecPlay(ReplayEntryType.Seed, ref seed);
        }

        public void RecPlayServerUpdate()
        {
            // One marker per server update; SkipIdleFrames consumes runs of them.
            RecPlayMarker(ReplayEntryType.ServerUpdate);
        }

        public void RecPlayCrashDumpDir(ref string crashDumpDir)
        {
            RecPlay(ReplayEntryType.CrashDumpDir, ref crashDumpDir);
        }

        public void RecPlayPrevReplayFile(ref string replayFilePathPrev)
        {
            RecPlay(ReplayEntryType.PrevReplayFile, ref replayFilePathPrev);
        }
        #endregion

        #region System time
        public void RecPlayDateTime(ref DateTime dateTime)
        {
            RecPlay(ReplayEntryType.DateTime, ref dateTime);
        }

        public void RecPlayDateTimeOffset(ref DateTimeOffset dateTimeOffset)
        {
            RecPlay(ReplayEntryType.DateTimeOffset, ref dateTimeOffset);
        }

        public void RecPlayStopwatchTime(ref long time)
        {
            RecPlay(ReplayEntryType.StopwatchTimeSmall, ref time);
        }

        public void RecPlayStopwatchTimeFloat(ref float time)
        {
            RecPlay(ReplayEntryType.StopwatchTimeFloatSmall, ref time);
        }

        public void RecPlayStopwatchTimeSpan(ref TimeSpan timeSpan)
        {
            RecPlay(ReplayEntryType.StopwatchTimeSpanSmall, ref timeSpan);
        }

        public void RecPlayStopwatchIsRunning(ref bool isRunning, ref bool isRunningPrev)
        {
            RecPlayIfChanged(ReplayEntryType.StopwatchIsRunningSmall, ref isRunning, ref isRunningPrev);
        }

        public void RecPlaySimpleSecsExpirationTimerExpired(ReplayEntryType replayEntryType, ref bool expired, ref bool expiredPrev)
        {
            RecPlayIfChanged(replayEntryType, ref expired, ref expiredPrev);
        }

        public void RecPlaySimpleSecsExpirationTimerStopTime(ReplayEntryType replayEntryType, ref long stopTimeSecs, ref long stopTimeSecsPrev)
        {
            RecPlayIfChanged(replayEntryType, ref stopTimeSecs, ref stopTimeSecsPrev);
        }

        public void RecPlayCurrentOffsetDayOfYearForDailyQuest(ref int currentDayOfYear, ref int currentDayOfYearPrev)
        {
            RecPlayIfChanged(ReplayEntryType.CurrentOffsetDayOfYearForDailyQuest, ref currentDayOfYear, ref currentDayOfYearPrev);
        }

        /// <summary>
        /// currentSeasonSliceGuid is what the slice would be without a replay; only a guid that
        /// differs from it is worth a value in the entry.
        /// </summary>
        public void RecPlayLastPassedSeasonSliceGuid(ref string sliceGuid, string currentSeasonSliceGuid)
        {
            // On playback, an entry recorded as unchanged hands out currentSeasonSliceGuid.
            var prev = currentSeasonSliceGuid;
            RecPlayIfChanged(ReplayEntryType.LastPassedSeasonSliceGuid, ref sliceGuid, ref prev);
        }

        public void RecPlayIsPingTime(ref bool isPingTime)
        {
            RecPlay(ReplayEntryType.IsPingTime, ref isPingTime);
        }
        #endregion

        #region Unity time
        /// <summary>
        /// Each prev belongs to the caller, one per property, and carries the last value between
        /// frames.
        /// </summary>
        public void RecPlayUnityDeltaTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityDeltaTime, ref value, ref prev);
        public void RecPlayUnitySmoothDeltaTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnitySmoothDeltaTime, ref value, ref prev);
        public void RecPlayUnityUnscaledDeltaTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityUnscaledDeltaTime, ref value, ref prev);
        public void RecPlayUnityFixedUnscaledDeltaTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityFixedUnscaledDeltaTime, ref value, ref prev);
        /// <summary>
        /// Realtime values are written on every call, without a change check.
        /// </summary>
        public void RecPlayUnityRealtimeSinceStartup(ref float value) => RecPlay(ReplayEntryType.UnityRealtimeSinceStartup, ref value);
        public void RecPlayUnityRealtimeSinceStartupAsDouble(ref double value) => RecPlay(ReplayEntryType.UnityRealtimeSinceStartupAsDouble, ref value);
        public void RecPlayUnityFixedUnscaledTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityFixedUnscaledTime, ref value, ref prev);
        public void RecPlayUnityFixedUnscaledTimeAsDouble(ref double value, ref double prev) => RecPlayIfChanged(ReplayEntryType.UnityFixedUnscaledTimeAsDouble, ref value, ref prev);
        public void RecPlayUnityUnscaledTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityUnscaledTime, ref value, ref prev);
        public void RecPlayUnityUnscaledTimeAsDouble(ref double value, ref double prev) => RecPlayIfChanged(ReplayEntryType.UnityUnscaledTimeAsDouble, ref value, ref prev);
        public void RecPlayUnityFixedTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityFixedTime, ref value, ref prev);
        public void RecPlayUnityFixedTimeAsDouble(ref double value, ref double prev) => RecPlayIfChanged(ReplayEntryType.UnityFixedTimeAsDouble, ref value, ref prev);
        public void RecPlayUnityTimeSinceLevelLoad(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityTimeSinceLevelLoad, ref value, ref prev);
        public void RecPlayUnityTimeSinceLevelLoadAsDouble(ref double value, ref double prev) => RecPlayIfChanged(ReplayEntryType.UnityTimeSinceLevelLoadAsDouble, ref value, ref prev);
        public void RecPlayUnityTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.UnityTime, ref value, ref prev);
        public void RecPlayUnityTimeAsDouble(ref double value, ref double prev) => RecPlayIfChanged(ReplayEntryType.UnityTimeAsDouble, ref value, ref prev);
        #endregion

        #region Screen, input and other Unity state
        public void RecPlayScreenMainWindowDisplayInfo(ref DisplayInfoWrapper value, ref DisplayInfoWrapper prev) => RecPlayIfChanged(ReplayEntryType.ScreenMainWindowDisplayInfo, ref value, ref prev);
        public void RecPlayScreenResolutions(ref ResolutionArrayWrapper value, ref ResolutionArrayWrapper prev) => RecPlayIfChanged(ReplayEntryType.ScreenResolutions, ref value, ref prev);
        public void RecPlayScreenFullScreen(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.ScreenFullScreen, ref value, ref prev);
        public void RecPlayScreenHeight(ref int value, ref int prev) => RecPlayIfChanged(ReplayEntryType.ScreenHeight, ref value, ref prev);
        public void RecPlayScreenWidth(ref int value, ref int prev) => RecPlayIfChanged(ReplayEntryType.ScreenWidth, ref value, ref prev);
        public void RecPlayScreenDisplayLayout(ref DisplayInfoListWrapper value, ref DisplayInfoListWrapper prev) => RecPlayIfChanged(ReplayEntryType.ScreenDisplayLayout, ref value, ref prev);
        public void RecPlayQualitySettingsVSyncCount(ref int value, ref int prev) => RecPlayIfChanged(ReplayEntryType.QualitySettingsVSyncCount, ref value, ref prev);
        public void RecPlayApplicationTargetFrameRate(ref int value, ref int prev) => RecPlayIfChanged(ReplayEntryType.ApplicationTargetFrameRate, ref value, ref prev);

        /// <summary>
        /// The previous mode is kept as a byte by the caller.
        /// </summary>
        public void RecPlayScreenFullScreenMode(ref FullScreenMode value, ref byte prev)
        {
            // The mode goes through the entry as a byte, so its values must fit in one.
            var valueByte = (byte)value;
            RecPlayIfChanged(ReplayEntryType.ScreenFullScreenMode, ref valueByte, ref prev);
            value = (FullScreenMode)valueByte;
        }

        public void RecPlayScreenResolution(ref Resolution resolution)
        {
            // Resolution passes through a wrapper and is copied back, so a played value reaches
            // the caller.
            var wrapper = new ResolutionWrapper(resolution);
            RecPlay(ReplayEntryType.ScreenResolution, ref wrapper);
            resolution = wrapper.resolution;
        }

        public void RecPlayInputEvents(InputEventTraceWrapper trace)
        {
            // trace is not by ref, so playback fills the passed wrapper in place.
            RecPlay(ReplayEntryType.InputEvents, ref trace);
        }

        public void RecPlayInputFieldText(ref string text)
        {
            RecPlay(ReplayEntryType.InputFieldText, ref text);
        }

        public void RecPlayCameraTransform(ref ReplayUnityPosRot value, ref ReplayUnityPosRot prev) => RecPlayIfChanged(ReplayEntryType.CameraTransform, ref value, ref prev);
        public void RecPlayParticleSystemIsPlaying(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.ParticleSystemIsPlaying, ref value, ref prev);
        public void RecPlayParticleSystemTime(ref float value, ref float prev) => RecPlayIfChanged(ReplayEntryType.ParticleSystemTime, ref value, ref prev);
        public void RecPlayVideoIsPlaying(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.VideoIsPlaying, ref value, ref prev);
        public void RecPlayWaitForTaskDoneIsCompleted(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.WaitForTaskDoneIsCompleted, ref value, ref prev);

        public void RecPlayRagdollReady(ref bool isReady)
        {
            RecPlay(ReplayEntryType.RagdollReady, ref isReady);
        }
        #endregion

        #region Files and preferences
        public void RecPlayFileExists(ref bool exists) => RecPlay(ReplayEntryType.FileExists, ref exists);
        public void RecPlayFileReadAllText(ref string text) => RecPlay(ReplayEntryType.FileReadAllText, ref text);
        /// <summary>
        /// Written as length plus raw bytes; null stays null.
        /// </summary>
        public void RecPlayFileReadAllBytes(ref byte[] bytes) => RecPlay(ReplayEntryType.FileReadAllBytes, ref bytes);
        public void RecPlayDirectoryExists(ref bool exists) => RecPlay(ReplayEntryType.DirectoryExists, ref exists);
        public void RecPlayDirectoryGetFiles(ref string[] files) => RecPlay(ReplayEntryType.DirectoryGetFiles, ref files);
        public void RecPlayPlayerPrefsGetFloat(ref float value) => RecPlay(ReplayEntryType.PlayerPrefsGetFloat, ref value);
        public void RecPlayPlayerPrefsGetInt(ref int value) => RecPlay(ReplayEntryType.PlayerPrefsGetInt, ref value);
        public void RecPlayPlayerPrefsGetString(ref string value) => RecPlay(ReplayEntryType.PlayerPrefsGetString, ref value);
        public void RecPlayPlayerPrefsHasKey(ref bool value) => RecPlay(ReplayEntryType.PlayerPrefsHasKey, ref value);
        public void RecPlayOfflineModeOpenFileSuccess(ref bool success) => RecPlay(ReplayEntryType.OfflineModeOpenFileSuccess, ref success);
        public void RecPlayIsBackendOnline(ref bool isBackendOnline) => RecPlay(ReplayEntryType.IsBackendOnline, ref isBackendOnline);

        public void RecPlayDeserializeSaveGameHeader<THeader>(ref THeader header) where THeader : class, IReplayEntry
        {
            // Read into the existing header when there is one; a header recorded as null comes
            // back null.
            RecPlay(ReplayEntryType.DeserializeSaveGameHeader, ref header);
        }

        public void RecPlayDeserializePlayerSaveFileHeader<THeader>(ref THeader header) where THeader : class, IReplayEntry
        {
            RecPlay(ReplayEntryType.DeserializePlayerSaveFileHeader, ref header);
        }
        #endregion

        #region Network
        public void RecPlayUnityWebRequestResult(IReplayEntry result, ref uint uploadedBytes, ref uint downloadedBytes)
        {
            lock (threadLock)
            {
                if (CanRecord(ReplayEntryType.UnityWebRequestResult))
                {
                    var entry = BeginEntry();
                    // Payload: the result's own bytes, then the two byte counts; playback fills
                    // result in place.
                    result.WriteToReplay(entry);
                    entry.Write(uploadedBytes);
                    entry.Write(downloadedBytes);
                    EndEntry(ReplayEntryType.UnityWebRequestResult);
                }
                else if (TryPlayEntry(ReplayEntryType.UnityWebRequestResult))
                {
                    result.ReadFromReplay(reader);
                    uploadedBytes = reader.ReadUInt32();
                    downloadedBytes = reader.ReadUInt32();
                }
            }
        }

        public void RecPlayWebSocketIsAvailable(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.WebSocketIsAvailable, ref value, ref prev);
        public void RecPlayWebSocketIsConnecting(ref bool value) => RecPlay(ReplayEntryType.WebSocketIsConnecting, ref value);
        public void RecPlayUdpClientNextSequence(ref int sequence) => RecPlay(ReplayEntryType.UdpClientNextSequence, ref sequence);
        public void RecPlayUdpClientIsConnected(ref bool isConnected) => RecPlay(ReplayEntryType.UdpClientIsConnected, ref isConnected);
        public void RecPlayUdpClientEstimatedRtt(ref int rttMs)
        {
            // A value is new when it differs from the last one handed out, and polls with no entry
            // next get that last value again. Example: estimates 40, 40, 55 record only 40 and 55.
            RecPlayPolled(ReplayEntryType.UdpClientEstimatedRtt, ref rttMs, rttMs != udpClientEstimatedRttPrev, udpClientEstimatedRttPrev);
            udpClientEstimatedRttPrev = rttMs;
        }

        /// <summary>
        /// An empty or null buffer means no packet and is not written; on playback, polls without a
        /// packet entry next get null.
        /// </summary>
        public void RecPlayUdpClientReceive(ref byte[] bytes) => RecPlayPolled(ReplayEntryType.UdpClientReceive, ref bytes, bytes != null && bytes.Length > 0, null);
        public void RecPlayUdpServerPort(ref int port) => RecPlay(ReplayEntryType.UdpServerPort, ref port);
        public void RecPlayUdpServerCreate(ref bool created) => RecPlay(ReplayEntryType.UdpServerCreate, ref created);
        public void RecPlayUdpServerClientIp(ref string ip) => RecPlay(ReplayEntryType.UdpServerClientIp, ref ip);

        /// <summary>
        /// The event is only meaningful when the poll returned one, so it is written then and
        /// read into the caller's object.
        /// </summary>
        public void RecPlayUdpServerPoll<TClientEvent>(ref bool pollResult, ref bool pollResultPrev, TClientEvent clientEvent) where TClientEvent : class
        {
            lock (threadLock)
            {
                if (CanRecord(ReplayEntryType.UdpServerPoll))
                {
                    var entry = BeginEntry();
                    // Written on every poll, changed or not; the event follows only when the poll
                    // returned one.
                    entry.Write(pollResult);
                    if (pollResult)
                    {
                        WriteValue(entry, typeof(TClientEvent), clientEvent);
                    }

                    EndEntry(ReplayEntryType.UdpServerPoll);
                    pollResultPrev = pollResult;
                }
                else if (TryPlayEntry(ReplayEntryType.UdpServerPoll))
                {
                    pollResult = reader.ReadBoolean();
                    if (pollResult)
                    {
                        // Fills the caller's event object in place.
                        ReadValue(reader, typeof(TClientEvent), clientEvent);
                    }

                    // prev follows the result in both modes.
                    pollResultPrev = pollResult;
                }
            }
        }
        #endregion

        #region Steam
        public void RecPlaySteamAppsGameLanguage(ref string value) => RecPlay(ReplayEntryType.SteamAppsGameLanguage, ref value);
        public void RecPlaySteamClientIsValid(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.SteamClientIsValid, ref value, ref prev);
        public void RecPlaySteamClientIsLoggedOn(ref bool value) => RecPlay(ReplayEntryType.SteamClientIsLoggedOn, ref value);
        public void RecPlaySteamClientSteamId(ref ulong value) => RecPlay(ReplayEntryType.SteamClientSteamId, ref value);
        public void RecPlaySteamClientName(ref string value) => RecPlay(ReplayEntryType.SteamClientName, ref value);
        public void RecPlaySteamClientState(ref byte value) => RecPlay(ReplayEntryType.SteamClientState, ref value);
        public void RecPlaySteamClientAppId(ref uint value) => RecPlay(ReplayEntryType.SteamClientAppId, ref value);
        public void RecPlaySteamClientRestartAppIfNecessary(ref bool value) => RecPlay(ReplayEntryType.SteamClientRestartAppIfNecessary, ref value);
        public void RecPlaySteamUserStatsIsAchievementFinished(ref bool value) => RecPlay(ReplayEntryType.SteamUserStatsIsAchievementFinished, ref value);
        public void RecPlaySteamUtilsIsOverlayEnabled(ref bool value) => RecPlay(ReplayEntryType.SteamUtilsIsOverlayEnabled, ref value);
        public void RecPlaySteamUtilsIpCountry(ref string value) => RecPlay(ReplayEntryType.SteamUtilsIpCountry, ref value);
        public void RecPlaySteamUtilsIsSteamInBigPictureMode(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.SteamUtilsIsSteamInBigPictureMode, ref value, ref prev);
        public void RecPlaySteamUtilsIsRunningOnSteamDeck(ref bool value, ref bool prev) => RecPlayIfChanged(ReplayEntryType.SteamUtilsIsRunningOnSteamDeck, ref value, ref prev);
        public void RecPlaySteamUtilsShowGamepadTextInput(ref bool value) => RecPlay(ReplayEntryType.SteamUtilsShowGamepadTextInput, ref value);
        public void RecPlaySteamUtilsGetEnteredGamepadText(ref string value) => RecPlay(ReplayEntryType.SteamUtilsGetEnteredGamepadText, ref value);

        public void RecPlaySteamUserGetAuthSessionTicket(ref AuthTicket authTicket)
        {
            // The ticket passes through a wrapper and is copied back, so a played ticket reaches
            // the caller.
            var wrapper = new AuthTicketWrapper(authTicket);
            RecPlay(ReplayEntryType.SteamUserGetAuthSessionTicket, ref wrapper);
            authTicket = wrapper.authTicket;
        }

        public void RecPlaySteamFriendsGetFriends(ref Friend friend)
        {
            // The friend passes through a wrapper in the same way and is copied back.
            var wrapper = new SteamFriendWrapper(friend);
            RecPlay(ReplayEntryType.SteamFriendsGetFriends, ref wrapper);
            friend = wrapper.friend;
        }
        #endregion
    }
}
