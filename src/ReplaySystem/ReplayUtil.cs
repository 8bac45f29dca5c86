/*
 * Reads a replay file's metadata and enumerates its entries. GetReplayMetadata opens the file for
 * playback in its own Replay, then walks the entries yielded by IterateReplayFile, which opens the
 * file again in a second Replay. For each metadata entry type, the first Replay seeks to that
 * entry's position and runs the matching RecPlay call, so its metadata fills in; a copy is taken
 * before it stops. IterateReplayFile is lazy: nothing is opened until enumeration starts, and its
 * replay is stopped when enumeration ends, throws or is abandoned.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace LansaLix.ReplaySystem
{
	public static class ReplayUtil
	{
		public static ReplayMetadata GetReplayMetadata(string replayFilePath, bool quickEntriesOnly = false)
        {
			// A missing file gives an empty ReplayMetadata, and no Replay is created.
			if (!File.Exists(replayFilePath))
            {
				return new ReplayMetadata();
            }

			Replay replay = new Replay();
			replay.StartPlaying(replayFilePath, Replay.ClientReplayType.None, 0, false, true, false, ReplayHelper.IsReplayCompressed(replayFilePath), true, null);

            int numEntriesToFind = 0;
            // Server replays target 2 counted entries (build number, commit hash); client replays
            // target 4 if current version (adding log name and full-replay preference), else 2.
            int numEntriesToFindDesired = ReplayAppTypeUtil.IsServer(replay.GetMetadataCopy().Header.AppType) ? 2 : (replay.IsCurrentVersion() ? 4 : 2);
            string version = "";

			foreach (var entry in IterateReplayFile(replayFilePath, Replay.ClientReplayType.None, null))
            {
                // The check runs before handling each entry, so quick mode stops on the entry
                // after the target is reached; otherwise the whole file is read.
                if (quickEntriesOnly && numEntriesToFind >= numEntriesToFindDesired)
                {
                    break;
                }

                switch (entry.replayEntryType)
                {
                    case ReplayEntryType.BuildNumber:
						{
                            replay.SetPosition(entry.pos);
                            // The same version string is passed by reference to both the build
                            // number and commit hash calls.
                            replay.RecPlayBuildNumber(ref version);
                            numEntriesToFind++;
                            break;
                        }
                    case ReplayEntryType.CommitHash:
                        {
                            replay.SetPosition(entry.pos);
                            replay.RecPlayCommitHash(ref version);
                            numEntriesToFind++;
                            break;
                        }
                    case ReplayEntryType.LogFileName:
                        {
                            if (replay.IsCurrentVersion())
                            {
                                replay.SetPosition(entry.pos);
                                replay.RecPlayLogName();
                                numEntriesToFind++;
                            }
                            break;
                        }
                    // Entering-world entries are never counted, so quick mode may stop before
                    // reaching them; hence the -1 set below.
                    case ReplayEntryType.EnteringWorld:
                        {
                            if (replay.IsCurrentVersion())
                            {
                                replay.SetPosition(entry.pos);
                                replay.RecPlayEnteringWorld();
                            }
                            break;
                        }
                    case ReplayEntryType.FullReplayPreference:
                        {
                            if (replay.IsCurrentVersion())
                            {
                                replay.SetPosition(entry.pos);
                                replay.RecPlayFullReplayPreference(false);
                                numEntriesToFind++;
                            }
                            break;
                        }
                }
			}

			// The copy is taken before Stop.
			ReplayMetadata result = replay.GetMetadataCopy();

			replay.Stop();
			if (quickEntriesOnly)
            {
                result.NumClientEnterWorlds = -1;  // Don't know, not looking
            }
			return result;
		}

        public static IEnumerable<Replay.ReplayFileEntryMatch> IterateReplayFile(string replayFilePath, Replay.ClientReplayType clientReplayType = Replay.ClientReplayType.None, Action<string> progressBar = null)
        {
            if (!File.Exists(replayFilePath))
            {
                yield break;
            }

            Replay replay = new Replay();

            replay.StartPlaying(replayFilePath, clientReplayType, 0, false, true, false, ReplayHelper.IsReplayCompressed(replayFilePath), true, progressBar);
            try
            {
                // Rewinds to the start after StartPlaying so enumeration covers the whole file.
                replay.SetPosition(0);
                foreach(var entry in replay.IterateEntries())
                {
                    yield return entry;
                }
            }
            finally
            {
                // Also runs when a caller breaks out early, as GetReplayMetadata does in quick
                // mode, since foreach disposes the enumerator.
                replay.Stop();
            }
        }
    }
}
