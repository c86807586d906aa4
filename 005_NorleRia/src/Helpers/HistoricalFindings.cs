using System;
using System.Collections.Generic;

namespace NorleRia.Helpers
{
    /// <summary>A scan reduced to what time-awareness needs.</summary>
    public sealed record HistoryScan(
        string Id,
        string FileName,
        IReadOnlyList<HostObservation> Hosts);

    /// <summary>
    /// The defaults are 30 grace days, with hosts matched without using the IP address.
    /// </summary>
    public sealed record FindingHistoryOptions(
        int GraceDays = 30,
        bool MatchOnIp = false);

    /// <summary>
    /// One VULN's life across a scan set:
    ///   • <see cref="Start"/>    = first scan presenting it.
    ///   • <see cref="Remediated"/> = best-effort crossing point.
    ///   • <see cref="LastSeen"/>   = last scan presenting it.
    /// </summary>
    public sealed class FindingOccurrence
    {
        public DateTimeOffset Start { get; internal set; }
        public DateTimeOffset LastSeen { get; internal set; }
        public DateTimeOffset? Remediated { get; internal set; }
        public string RemediatedBy { get; internal set; } = string.Empty;

        /// <summary>
        /// Defaults to 1. It is internal, so only code in this assembly can change it.
        /// </summary>
        internal int Required { get; set; } = 1;
    }
}
