/*
 * Describes a load test, its virtual machine ids and its bots, with each date kept as a raw string
 * and converted on request. Both date methods return DateTime.MinValue for a null or empty string
 * and otherwise call DateTime.Parse, which throws on text it cannot read.
 */
using System;

namespace LansaLix.Ares.Networking
{
    [Serializable]
    public class LoadTestBot
    {
        public string botId = "";
        public string state = "";
        public string stateUpdatedDateUtc = "";
        public string logPath = "";

        /// <summary>
        /// DateTime.Parse uses the current culture, and text ending in "Z" is converted to local
        /// time.
        /// </summary>
        public DateTime StateUpdatedDateUtc()
        {
            if (string.IsNullOrEmpty(stateUpdatedDateUtc))
            {
                return DateTime.MinValue;
            }
            return DateTime.Parse(stateUpdatedDateUtc);
        }
    }

    [Serializable]
    public class LoadTest
    {
        public string id = "";
        public string createdDateUtc = "";
        public string[] vmInstanceIds = new string[0];
        public LoadTestBot[] bots = new LoadTestBot[0];
        public int expectedVmCount;
        public int expectedBotCount;

        public DateTime CreatedDateUtc()
        {
            if (string.IsNullOrEmpty(createdDateUtc))
            {
                return DateTime.MinValue;
            }
            return DateTime.Parse(createdDateUtc);
        }
    }

    /// <summary>
    /// loadTest has no initializer, so it is null until assigned or deserialized.
    /// </summary>
    public class LoadTestWrapper
    {
        public LoadTest loadTest;
    }
}
