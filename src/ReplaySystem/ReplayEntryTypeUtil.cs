/*
 * Assigns each ReplayEntryType the id bytes used for it and sorts the types into stream groups.
 * The static constructor builds one id per enum value. Most types get four bytes from a consistent
 * hash of the value's name, and the four small stopwatch types get one byte equal to the enum
 * value. It also indexes the four-byte ids by their first byte. GROUP_END sentinel values split
 * the enum into ranges, and IsUsedByApp combines app type, mode and client replay type to decide
 * which types a given app and stream use.
 */
using System.Collections.Generic;

namespace LansaLix.ReplaySystem
{
    public static class ReplayEntryTypeUtil
    {
        /// <summary>
        /// The lookups below index replayEntryTypeGuids by (int)type, so entry i must belong to
        /// enum value i; that holds only if the cached values run 0, 1, 2 and so on with no gaps,
        /// in that order.
        /// </summary>
        public static readonly EnumValuesCache<ReplayEntryType> valuesCache = new EnumValuesCache<ReplayEntryType>();
        private static List<List<byte>> replayEntryTypeGuids = new List<List<byte>>();
        public static Dictionary<byte, List<ReplayEntryType>> replayEntryStartingBytes = new Dictionary<byte, List<ReplayEntryType>>();

        static ReplayEntryTypeUtil()
        {
            for (int i = 0; i < valuesCache.Count; ++i)
            {
                ReplayEntryType t = valuesCache[i].value;
                if (t.UsesLargeId())
                {
                    // The id comes from the name, not the numeric value, so reordering enum
                    // members keeps it the same; the bytes are stored low byte first, e.g. hash
                    // 0x0A0B0C0D gives 0D 0C 0B 0A.
                    int hash = ConsistentHash.GetHash(valuesCache[i].name);
                    List<byte> guid = new List<byte>(4);
                    guid.Add((byte)hash);
                    guid.Add((byte)(hash >> 8));
                    guid.Add((byte)(hash >> 16));
                    guid.Add((byte)(hash >> 24));
                    replayEntryTypeGuids.Add(guid);
                }
                else
                {
                    // A small id is the enum value cut to one byte, so these types need values
                    // below 256 to stay distinct.
                    List<byte> guid = new List<byte>(1);
                    guid.Add((byte)t);
                    replayEntryTypeGuids.Add(guid);
                }
            }

            // This is a second pass because GetIdIthByte reads the id lists that the first loop
            // fills.
            for (int i = 0; i < valuesCache.Count; ++i)
            {
                ReplayEntryType t = valuesCache[i].value;
                if (t.UsesLargeId())
                {
                    // Several types can share a first byte, so each key maps to a list; small-id
                    // types are never added to this index.
                    byte startingByte = t.GetIdIthByte(0);
                    if (!replayEntryStartingBytes.ContainsKey(startingByte))
                    {
                        replayEntryStartingBytes.Add(startingByte, new List<ReplayEntryType>());
                    }

                    replayEntryStartingBytes[startingByte].Add(t);
                }
            }
        }

        /// <summary>
        /// Returns 1 for the four small stopwatch types and 4 for every other type.
        /// </summary>
        public static int GetIdNumBytes(this ReplayEntryType replayEntryType)
        {
            return replayEntryTypeGuids[(int)replayEntryType].Count;
        }

        public static byte GetIdIthByte(this ReplayEntryType replayEntryType, int index)
        {
            return replayEntryTypeGuids[(int)replayEntryType][index];
        }

        /// <summary>
        /// This must match the single-byte ids built in the static constructor; adding a case here
        /// shrinks that type's id to one byte.
        /// </summary>
        public static bool UsesLargeId(this ReplayEntryType replayEntryType)
        {
            switch (replayEntryType)
            {
                case ReplayEntryType.StopwatchTimeSmall:
                case ReplayEntryType.StopwatchTimeFloatSmall:
                case ReplayEntryType.StopwatchTimeSpanSmall:
                case ReplayEntryType.StopwatchIsRunningSmall:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Types declared before GROUP_END_IN_ALL are part of both client playback streams, and
        /// IsUsedByApp also keeps them for non-client apps.
        /// </summary>
        public static bool IsInAll(this ReplayEntryType replayEntryType)
        {
            return (int)replayEntryType < (int)ReplayEntryType.GROUP_END_IN_ALL;
        }

        /// <summary>
        /// Both bounds are exclusive, so the sentinels themselves belong to no group; e.g. the
        /// value right after GROUP_END_IN_ALL qualifies, while GROUP_END_SERVER_AND_CLIENT_FULL
        /// does not.
        /// </summary>
        public static bool IsServerAndClientFull(this ReplayEntryType replayEntryType)
        {
            return (int)replayEntryType > (int)ReplayEntryType.GROUP_END_IN_ALL && // exclusive
                   (int)replayEntryType < (int)ReplayEntryType.GROUP_END_SERVER_AND_CLIENT_FULL; // exclusive
        }

        public static bool IsClientSimulationOnly(this ReplayEntryType replayEntryType)
        {
            return (int)replayEntryType > (int)ReplayEntryType.GROUP_END_SERVER_AND_CLIENT_FULL && // exclusive
                   (int)replayEntryType < (int)ReplayEntryType.GROUP_END_CLIENT_SIMULATION_ONLY; // exclusive
        }

        public static bool IsClientFullOnly(this ReplayEntryType replayEntryType)
        {
            return (int)replayEntryType > (int)ReplayEntryType.GROUP_END_CLIENT_SIMULATION_ONLY && // exclusive
                   (int)replayEntryType < (int)ReplayEntryType.GROUP_END_CLIENT_FULL_ONLY; // exclusive
        }

        public static bool IsGroup(this ReplayEntryType replayEntryType)
        {
            switch (replayEntryType)
            {
                case ReplayEntryType.GROUP_END_IN_ALL:
                case ReplayEntryType.GROUP_END_SERVER_AND_CLIENT_FULL:
                case ReplayEntryType.GROUP_END_CLIENT_SIMULATION_ONLY:
                case ReplayEntryType.GROUP_END_CLIENT_FULL_ONLY:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A non-client app keeps every non-sentinel type. A client in Playing mode keeps only the
        /// types of its client replay stream. A client that is not playing keeps that same filtered
        /// set when the replay type is Simulation, and every non-sentinel type otherwise.
        /// </summary>
        public static bool IsUsedByApp(this ReplayEntryType replayEntryType, ReplayAppType appType, Replay.Mode mode, Replay.ClientReplayType clientReplayType)
        {
            if (appType.IsClient())
            {
                if (mode == Replay.Mode.Playing)
                {
                    return IsInClientPlaybackStream(replayEntryType, clientReplayType);
                }
                else
                {
                    if (clientReplayType == Replay.ClientReplayType.Simulation)
                    {
                        return IsInClientPlaybackStream(replayEntryType, clientReplayType);
                    }

                    return !replayEntryType.IsGroup();
                }
            }

            return !replayEntryType.IsGroup();
        }

        /// <summary>
        /// Full takes the in-all, server-and-client-full and client-full-only ranges, and
        /// Simulation takes the in-all and client-simulation-only ranges; e.g. a
        /// client-simulation-only type is left out of a Full stream. Any other replay type keeps
        /// everything except the sentinels.
        /// </summary>
        public static bool IsInClientPlaybackStream(this ReplayEntryType replayEntryType, Replay.ClientReplayType clientReplayType)
        {
            switch (clientReplayType)
            {
                case Replay.ClientReplayType.Full:
                    return replayEntryType.IsInAll() || replayEntryType.IsServerAndClientFull() || replayEntryType.IsClientFullOnly();
                case Replay.ClientReplayType.Simulation:
                    return replayEntryType.IsInAll() || replayEntryType.IsClientSimulationOnly();
                default:
                    return !replayEntryType.IsGroup(); // no group
            }
        }
    }
}
