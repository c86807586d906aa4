using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using NorleRia.Services;

namespace NorleRia.Helpers
{
    /// <summary>
    /// Exploit Prediction Scoring System data from FIRST, refreshed daily (epss.empiricalsecurity.com).
    /// A published file looks like
    ///     #model_version:v2025.03.14,score_date:2025-07-24T12:55:00Z
    ///     cve,epss,percentile
    ///     CVE-1999-0001,0.001350000,0.046580000
    /// EPSS answers a complementary question to CISA KEV: not "was it exploited", but
    /// "how likely is it to be exploited in the next 30 days". Not a zero-day predictor.
    /// </summary>
    public static class EpssData
    {
        /// <summary>
        /// The override keeps this name even when the imported source was plain CSV, because
        /// ImportAsync compresses it on the way in and both loaders parse it as gzip.
        /// </summary>
        public const string FileName = "epss.csv.gz";
        /// <summary>
        /// Not read here. AgeInDays gives the number to compare against it.
        /// </summary>
        public const int StaleAfterDays = 30;

        /// <summary>
        /// Keys compare ignoring case, so "cve-2021-1234" and "CVE-2021-1234" find the same entry.
        /// Apply and Clear replace the whole dictionary rather than editing it in place.
        /// </summary>
        private static Dictionary<string, EpssEntry> _map = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds at most the first ten characters of the header's score_date, e.g. "2025-07-24"
        /// from "2025-07-24T12:55:00Z". It is empty when nothing is loaded.
        /// </summary>
        public static string ScoreDate { get; private set; } = string.Empty;

        /// <summary>
        /// When false, Match returns null, so Cells yields three empty strings. The loaded data is
        /// kept.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        public static bool IsLoaded { get; private set; }

        public static ReferenceMeta? Meta { get; private set; }

        /// <summary>Whole days since the scores were computed, or null if unknown.</summary>
        public static int? AgeInDays
        {
            get
            {
                // Parsing fails on an empty or malformed ScoreDate, and that gives null rather
                // than an age of zero.
                if (!DateTime.TryParseExact(ScoreDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var d))
                    return null;
                // A score date later than today would give a negative span, so it is floored at 0.
                return Math.Max(0, (DateTime.Today - d.Date).Days);
            }
        }

        public static string OverridePath(IResourceLoader res) => Path.Combine(res.AppDataDirectory, FileName);

        /// <summary>Override first, then the packaged default; otherwise clear.</summary>
        public static async Task LoadAsync(IResourceLoader res)
        {
            try
            {
                Parsed? parsed = null;

                // An existing override always wins, even if it is older than the packaged file. A
                // failure while reading it falls to the outer catch and clears everything. It does
                // not fall back to the packaged file.
                if (File.Exists(OverridePath(res)))
                {
                    await using var fs = File.OpenRead(OverridePath(res));
                    parsed = await Task.Run(() => Parse(fs, gzipped: true));
                }
                else
                {
                    try
                    {
                        await using var s = await res.OpenPackagedFileAsync(FileName);
                        parsed = await Task.Run(() => Parse(s, gzipped: true));
                    }
                    catch (Exception)
                    {
                        // No packaged file shipped — fine, this feature needs a download.
                    }
                }

                // A file that parses but yields no scores counts as no data, so stale scores from
                // an earlier load are also dropped.
                if (parsed is { Items.Count: > 0 }) Apply(parsed);
                else Clear();
            }
            catch (Exception)
            {
                Clear();
            }
        }

        /// <summary>Verify, atomically replace the override, apply.</summary>
        public static async Task ImportAsync(IResourceLoader res, string sourcePath)
        {
            // The format is sniffed from the magic bytes, not the extension, so both a plain .csv
            // and a .csv.gz are accepted.
            bool gzipped = await Task.Run(() => IsGzip(sourcePath));

            Parsed parsed;
            // The source is parsed fully before anything is written, so a bad file throws here and
            // leaves the current override and the in-memory data untouched.
            await using (var fs = File.OpenRead(sourcePath))
                parsed = await Task.Run(() => Parse(fs, gzipped));

            if (parsed.Items.Count == 0)
                throw new InvalidDataException(
                    "No EPSS scores found — is this FIRST's epss_scores-YYYY-MM-DD.csv.gz?");

            string target = OverridePath(res);
            // Writing to a side file and then moving it over the target means a crash during the
            // copy can never leave a half-written override behind.
            string temp = target + ".tmp";

            // The source is opened a second time because the first stream was consumed by parsing.
            await using (var src = File.OpenRead(sourcePath))
            await using (var dst = File.Create(temp))
            {
                // Gzip input is copied byte for byte. Plain CSV is compressed so the override
                // always matches FileName and the gzipped: true used in LoadAsync.
                if (gzipped)
                {
                    await src.CopyToAsync(dst);
                }
                else
                {
                    await using var gz = new GZipStream(dst, CompressionLevel.Optimal);
                    // The using on gz ends before the using on dst, so the gzip trailer is flushed
                    // before the file is closed and moved.
                    await src.CopyToAsync(gz);
                }
            }

            File.Move(temp, target, overwrite: true);
            Apply(parsed);
        }

        /// <summary>
        /// Throws on a null cve. Surrounding spaces are trimmed, so " CVE-2021-1234" still matches.
        /// </summary>
        public static EpssEntry? Get(string cve) => _map.TryGetValue(cve.Trim(), out var e) ? e : null;

        /// <summary>
        /// The HIGHEST-scoring of a finding's CVEs: the ranking decision is made by the
        /// most-likely-to-be-exploited CVE, and displaying the first CVE
        /// regardless would hide it. Null when none of them are known to EPSS.
        /// </summary>
        public static EpssEntry? Match(IEnumerable<string> cves)
        {
            if (!Enabled) return null;

            EpssEntry? best = null;
            foreach (var cve in cves)
            {
                var e = Get(cve);
                if (e is null) continue;
                // Only a strictly greater score replaces the current best, so a tie keeps the
                // earliest CVE in the list. An empty list gives null.
                if (best is null || e.Value.Score > best.Value.Score) best = e;
            }
            return best;
        }

        /// <summary>
        /// The three report cells for one finding's CVEs, or empty strings for all three.
        /// The lookup is local, against the map already in this process.
        /// </summary>
        public static (string Score, string Percentile, string ScoreDate) Cells(IEnumerable<string> cves)
        {
            var m = Match(cves);
            return m is { } e ? (FormatScore(e), FormatPercentile(e), ScoreDate)
                              : (string.Empty, string.Empty, string.Empty);
        }

        /// <summary>Distinct CVEs across the payload that are unscored — for a coverage note.</summary>
        public static int CountUnscored(IEnumerable<string> cveColumns)
        {
            var unknown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var column in cveColumns)
                foreach (var cve in SplitCves(column))
                    if (!_map.ContainsKey(cve)) unknown.Add(cve);
            return unknown.Count;
        }

        /// <summary>
        /// The finding's comma-separated CVE column, trimmed, in order, empties dropped.
        /// The one place split semantics live: Match and CountUnscored must agree on
        /// what a finding's CVE list IS.
        /// </summary>
        public static IEnumerable<string> SplitCves(string? cveColumn) =>
            (cveColumn ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>
        /// A fraction becomes a percent with two decimals, e.g. 0.00135 gives "0.14%". The
        /// invariant culture keeps the '.' separator.
        /// </summary>
        public static string FormatScore(EpssEntry e) => (e.Score * 100).ToString("0.00", CultureInfo.InvariantCulture) + "%";

        /// <summary>"89th", not ".8923..." — nobody thinks in percentile fractions.</summary>
        public static string FormatPercentile(EpssEntry e)
        {
            // A percentile of 0.8923 gives 89. A stray value above 1 or below 0 is clamped into
            // 0..100.
            int pct = Math.Clamp((int)Math.Floor(e.Percentile * 100), 0, 100);
            // The teens take "th" (11th, 12th, 13th, 111th). Otherwise the last digit decides,
            // e.g. 21st, 22nd, 23rd, 100th.
            string suffix = (pct % 100) is >= 11 and <= 13 ? "th" : (pct % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
            return pct.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>
        /// Leading '#key:value' lines form a file's header and are the only place the
        /// score date lives, so the date travels with the data (fed-in
        /// override can be weeks newer than the bundled one). Splitting on every ':'
        /// would shred "score_date:2026-04-09T11:00:00Z" mid-value; lines are split on ','
        /// first, then each half on ':' at most once.
        /// </summary>
        public static Parsed Parse(Stream stream, bool gzipped)
        {
            var parsed = new Parsed();
            // leaveOpen keeps the caller's stream alive. The caller owns it and disposes it with
            // its own using.
            using var gz = gzipped ? new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true) : null;
            using var reader = new StreamReader(gz ?? stream, leaveOpen: true);

            int iCve = -1, iEpss = -1, iPct = -1;
            for (string? line; (line = reader.ReadLine()) != null;)
            {
                if (line.Length == 0) continue;

                // Header lines are recognised anywhere in the file, not only before the column
                // row.
                if (line[0] == '#')
                {
                    foreach (var part in line.TrimStart('#').Split(','))
                    {
                        var kv = part.Split(':', 2);
                        if (kv.Length != 2) continue;
                        if (kv[0].Trim().Equals("model_version", StringComparison.OrdinalIgnoreCase))
                            parsed.ModelVersion = kv[1].Trim();
                        else if (kv[0].Trim().Equals("score_date", StringComparison.OrdinalIgnoreCase))
                            parsed.ScoreDate = kv[1].Trim();
                    }
                    continue;
                }

                var f = line.Split(',');
                // The first non-'#' line is taken as the column header, in any column order. If it
                // lacks any of the three names, the whole file is rejected.
                if (iCve < 0)
                {
                    iCve = Array.FindIndex(f, c => c.Trim().Equals("cve", StringComparison.OrdinalIgnoreCase));
                    iEpss = Array.FindIndex(f, c => c.Trim().Equals("epss", StringComparison.OrdinalIgnoreCase));
                    iPct = Array.FindIndex(f, c => c.Trim().Equals("percentile", StringComparison.OrdinalIgnoreCase));
                    if (iCve < 0 || iEpss < 0 || iPct < 0)
                        throw new InvalidDataException("This isn't an EPSS file: no cve, epss and percentile columns.");
                    continue;
                }

                // Short rows are skipped instead of throwing an IndexOutOfRange exception.
                if (f.Length <= Math.Max(iCve, Math.Max(iEpss, iPct))) continue;
                var cve = f[iCve].Trim();
                // Rows whose cve cell does not start with "CVE-" are skipped, and so are rows with
                // an unparseable score or percentile. For duplicate CVEs the last row wins.
                if (!cve.StartsWith("CVE-", StringComparison.OrdinalIgnoreCase)) continue;
                if (double.TryParse(f[iEpss], NumberStyles.Float, CultureInfo.InvariantCulture, out double score)
                    && double.TryParse(f[iPct], NumberStyles.Float, CultureInfo.InvariantCulture, out double pct))
                    parsed.Items[cve] = new EpssEntry(score, pct);
            }
            return parsed;
        }

        private static bool IsGzip(string path)
        {
            using var fs = File.OpenRead(path);
            // A file shorter than two bytes reads -1 and counts as not gzip.
            return fs.ReadByte() == 0x1F && fs.ReadByte() == 0x8B;
        }

        private static void Apply(Parsed parsed)
        {
            // The parsed dictionary is taken over as is, so it keeps Parsed's case-insensitive
            // comparer.
            _map = parsed.Items;
            ScoreDate = parsed.ScoreDate.Length >= 10 ? parsed.ScoreDate[..10] : parsed.ScoreDate;
            Meta = new ReferenceMeta
            {
                Source = "FIRST EPSS",
                Version = parsed.ModelVersion,
                Date = ScoreDate,
                Count = parsed.Items.Count,
            };
            IsLoaded = true;
        }

        private static void Clear()
        {
            _map = new Dictionary<string, EpssEntry>(StringComparer.OrdinalIgnoreCase);
            ScoreDate = string.Empty;
            Meta = null;
            IsLoaded = false;
        }

        public sealed class Parsed
        {
            public Dictionary<string, EpssEntry> Items { get; } = new(StringComparer.OrdinalIgnoreCase);
            public string ModelVersion { get; set; } = string.Empty;
            public string ScoreDate { get; set; } = string.Empty;
        }
    }
}
