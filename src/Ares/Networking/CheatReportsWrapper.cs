/*
 * Holds cheat reports as a count plus an array. The array, each report's strings and its creation
 * date start as empty arrays, empty strings and DateTime.MinValue, so none of them is null until a
 * value is assigned.
 */
using System;

namespace LansaLix.Ares.Networking {
    public sealed class CheatReportsWrapper {
        public int reportsCount;
        public CheatReport[] cheatReports = new CheatReport[0];
    }

    public sealed class CheatReport {
        public int id;
        public string playerId = string.Empty;
        public string reportJson = string.Empty;
        public string status = string.Empty;
        public DateTime createdDateUtc = DateTime.MinValue;
    }
}
