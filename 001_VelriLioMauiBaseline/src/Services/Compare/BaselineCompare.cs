using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.Services.Compare;

/// <summary>
/// One compared host. <see cref="SourceRow"/> is zero for a baseline-only host, which has
/// no source row to point back to.
/// </summary>
public sealed record HostComparison
{
    public required string MatchKey { get; init; }

    public required string DisplayName { get; init; }

    public required CompareOutcome Outcome { get; init; }

    public required IReadOnlyList<FieldDifference> Differences { get; init; }

    public required int SourceRow { get; init; }

    public bool HasChanges => Differences.Any(d => d.Kind == DifferenceKind.Changed);
}

/// <summary>Headline counts for the whole comparison.</summary>
public sealed record CompareSummary
{
    public required int Matched { get; init; }

    public required int Differing { get; init; }

    public required int OnlyInBaseline { get; init; }

    public required int OnlyInSource { get; init; }

    /// <summary>Source rows skipped because their match key came out blank.</summary>
    public required int RowsWithNoKey { get; init; }

    /// <summary>Later source rows whose key had already been seen; the first wins.</summary>
    public required int DuplicateSourceRows { get; init; }

    public int TotalCompared => Matched + Differing + OnlyInBaseline + OnlyInSource;
}

public sealed record CompareResult(IReadOnlyList<HostComparison> Rows, CompareSummary Summary);

/// <summary>
/// Puts a source workbook alongside an in-app baseline and reports where
/// the two disagree.
///
/// This is deliberately read-only against the baseline.
/// </summary>
public static class BaselineCompare
{
    /// <summary>
    /// Fields strong enough to identify a host on their own. Anything weaker - an asset
    /// type, a location - matches far too many unrelated rows to build a compare on.
    /// </summary>
    public static IReadOnlyList<ExcelHostField> MatchFields { get; } =
        [ExcelHostField.Hostname, ExcelHostField.Ip, ExcelHostField.Mac, ExcelHostField.Fqdn];

    /// <summary>
    /// Runs the compare.
    /// </summary>
    /// <param name="document">The live baseline document.</param>
    /// <param name="rows">The stripped source rows, header row excluded.</param>
    /// <param name="columnMap">Header column index for each recognised field.</param>
    /// <param name="matchField">
    /// Which identifying field drives the join. Must be one of
    /// <see cref="MatchFields"/>, and must appear in <paramref name="columnMap"/>.
    /// </param>
    public static CompareResult Compare(
        BaselineDocument document,
        IEnumerable<IReadOnlyList<string>> rows,
        IReadOnlyDictionary<ExcelHostField, int> columnMap,
        ExcelHostField matchField)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(columnMap);

        if (!MatchFields.Contains(matchField))
            throw new ArgumentException($"{matchField} is not identifying enough to match on.", nameof(matchField));
        // The join column must be mapped. Without it every row would read blank and be counted as
        // keyless.
        if (!columnMap.TryGetValue(matchField, out var matchColumn))
            throw new ArgumentException($"No column is mapped to {matchField}.", nameof(columnMap));

        var baselineByKey = new Dictionary<string, BaselineHost>(StringComparer.Ordinal);
        foreach (var host in document.Hosts)
        {
            // A baseline host with a blank key is never indexed, so no source row can pair with it
            // and it lands in the baseline-only pass below.
            var key = NormalizeKey(ReadField(host, matchField), matchField);
            if (key.Length > 0)
                baselineByKey.TryAdd(key, host);
        }

        var comparisons = new List<HostComparison>();
        var consumed = new HashSet<string>(StringComparer.Ordinal);
        var baselineMatched = new HashSet<BaselineHost>();
        var noKey = 0;
        var duplicates = 0;
        var rowNumber = 0;

        foreach (var row in rows)
        {
            // Counts every data row, including skipped ones, so SourceRow stays 1-based against
            // the rows as given. Zero is left free for baseline-only hosts.
            rowNumber++;

            // The raw cell is kept for the display fallback. Only the normalised key is used for
            // lookups.
            var raw = Cell(row, matchColumn);
            var key = NormalizeKey(raw, matchField);
            if (key.Length == 0)
            {
                noKey++;
                continue;
            }
            // Duplicate detection runs on the normalised key, so "host1" and " HOST1 " count as
            // the same row. Only the first one is compared.
            if (!consumed.Add(key))
            {
                duplicates++;
                continue;
            }

            if (baselineByKey.TryGetValue(key, out var host))
            {
                // Recorded so the pass below can tell which baseline hosts no source row reached.
                baselineMatched.Add(host);
                var diffs = CompareFields(host, row, columnMap, matchField);
                // Blank-on-one-side differences alone leave the outcome at Match. Only a real
                // value conflict makes it Differs.
                var outcome = diffs.Any(d => d.Kind == DifferenceKind.Changed)
                    ? CompareOutcome.Differs
                    : CompareOutcome.Match;
                comparisons.Add(new HostComparison
                {
                    MatchKey = key,
                    DisplayName = host.Name,
                    Outcome = outcome,
                    Differences = diffs,
                    SourceRow = rowNumber
                });
            }
            else
            {
                comparisons.Add(new HostComparison
                {
                    MatchKey = key,
                    DisplayName = DescribeSourceRow(row, columnMap, raw),
                    Outcome = CompareOutcome.OnlyInSource,
                    Differences = MappedFields(columnMap, matchField)
                        .Select(f => (Field: f, Value: Cell(row, columnMap[f])))
                        .Where(x => x.Value.Length > 0)
                        .Select(x => new FieldDifference(x.Field, "", x.Value, DifferenceKind.BlankInBaseline))
                        .ToList(),
                    SourceRow = rowNumber
                });
            }
        }

        // This walks the hosts in document order, so leftovers come out in that order before
        // sorting. It also covers hosts skipped during indexing for a blank or repeated key.
        foreach (var host in document.Hosts)
        {
            if (!baselineMatched.Contains(host))
            {
                comparisons.Add(new HostComparison
                {
                    MatchKey = NormalizeKey(ReadField(host, matchField), matchField),
                    DisplayName = host.Name,
                    Outcome = CompareOutcome.OnlyInBaseline,
                    Differences = [],
                    SourceRow = 0
                });
            }
        }

        // The counts are taken before sorting and come from the outcomes themselves, so
        // TotalCompared equals Rows.Count. Skipped and duplicate rows are counted apart.
        var summary = new CompareSummary
        {
            Matched = comparisons.Count(c => c.Outcome == CompareOutcome.Match),
            Differing = comparisons.Count(c => c.Outcome == CompareOutcome.Differs),
            OnlyInBaseline = comparisons.Count(c => c.Outcome == CompareOutcome.OnlyInBaseline),
            OnlyInSource = comparisons.Count(c => c.Outcome == CompareOutcome.OnlyInSource),
            RowsWithNoKey = noKey,
            DuplicateSourceRows = duplicates
        };

        // Things needing a look float to the top; agreements sink.
        var ordered = comparisons
            .OrderBy(c => c.Outcome switch
            {
                CompareOutcome.Differs => 0,
                CompareOutcome.OnlyInSource => 1,
                CompareOutcome.OnlyInBaseline => 2,
                _ => 3
            })
            .ThenBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new CompareResult(ordered, summary);
    }

    /// <summary>
    /// Pairwise field comparison. Only mapped fields take part, and the match field itself
    /// is skipped since equality on it is what got the two hosts paired up in the first place.
    /// </summary>
    private static List<FieldDifference> CompareFields(
        BaselineHost host,
        IReadOnlyList<string> row,
        IReadOnlyDictionary<ExcelHostField, int> columnMap,
        ExcelHostField matchField)
    {
        var diffs = new List<FieldDifference>();
        foreach (var field in MappedFields(columnMap, matchField))
        {
            // The source side is already trimmed by Cell. The baseline side is trimmed here so
            // that padding alone never counts as a change.
            var baseline = ReadField(host, field).Trim();
            var source = Cell(row, columnMap[field]);
            if (baseline.Length == 0 && source.Length == 0)
                continue;

            // A pair of equal non-blank values falls through to null and is not recorded. That is
            // why a Match can still carry blank-side entries.
            var kind = (baseline.Length, source.Length) switch
            {
                (> 0, > 0) when !Equivalent(baseline, source, field) => DifferenceKind.Changed,
                (> 0, 0) => DifferenceKind.BlankInSource,
                (0, > 0) => DifferenceKind.BlankInBaseline,
                _ => (DifferenceKind?)null
            };
            if (kind is { } k)
                diffs.Add(new FieldDifference(field, baseline, source, k));
        }
        return diffs;
    }

    /// <summary>Mapped fields other than the one the rows were joined on, in a stable order.</summary>
    private static IEnumerable<ExcelHostField> MappedFields(
        IReadOnlyDictionary<ExcelHostField, int> columnMap, ExcelHostField matchField)
        => columnMap.Keys.Where(f => f != matchField).OrderBy(f => f.ToString(), StringComparer.Ordinal);

    /// <summary>
    /// A name to show for a source-only row, taken from the likely host columns,
    /// falling back to the raw match key.
    /// </summary>
    private static string DescribeSourceRow(
        IReadOnlyList<string> row, IReadOnlyDictionary<ExcelHostField, int> columnMap, string rawKey)
    {
        // Preference order is hostname, then FQDN, then IP. MAC is not tried because it reads
        // poorly as a name. The first non-blank mapped cell wins.
        foreach (var candidate in new[] { ExcelHostField.Hostname, ExcelHostField.Fqdn, ExcelHostField.Ip })
        {
            if (columnMap.TryGetValue(candidate, out var col))
            {
                var text = Cell(row, col);
                if (text.Length > 0)
                    return text;
            }
        }
        // Reached when none of those columns is mapped or all are blank. The untrimmed-case raw
        // key is shown, not the upper-cased one.
        return rawKey;
    }

    /// <summary>
    /// Equality per field. MAC is compared with the separators stripped so that
    /// <c>AA-BB-CC-DD-EE-FF</c> and <c>aabb.ccdd.eeff</c> count as the same address.
    /// </summary>
    private static bool Equivalent(string left, string right, ExcelHostField field)
    {
        // Outside the key, MAC values keep their separators, so they must be stripped here too.
        // Otherwise a formatting change alone would show as Changed.
        if (field == ExcelHostField.Mac)
            return string.Equals(StripMac(left), StripMac(right), StringComparison.OrdinalIgnoreCase);
        return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeKey(string? value, ExcelHostField field)
    {
        var trimmed = (value ?? "").Trim();
        if (trimmed.Length == 0)
            return "";
        // Keys are upper-cased so the ordinal dictionary behaves case-insensitively. For example,
        // "aa-bb-cc-dd-ee-ff" becomes "AABBCCDDEEFF".
        return field == ExcelHostField.Mac
            ? StripMac(trimmed).ToUpperInvariant()
            : trimmed.ToUpperInvariant();
    }

    private static string StripMac(string value)
        => string.Concat(value.Where(char.IsLetterOrDigit));

    /// <summary>Reads the string value of a baseline field by enum, so callers can iterate fields generically.</summary>
    private static string ReadField(BaselineHost host, ExcelHostField field) => field switch
    {
        ExcelHostField.Hostname => host.Name ?? "",
        ExcelHostField.Ip => host.Info.Ip ?? "",
        ExcelHostField.Mac => host.Info.Mac ?? "",
        ExcelHostField.Fqdn => host.Info.Fqdn ?? "",
        ExcelHostField.Os => host.Info.Os ?? "",
        ExcelHostField.AssetType => host.Info.AssetType ?? "",
        ExcelHostField.Manufacturer => host.Info.Manufacturer ?? "",
        ExcelHostField.Model => host.Info.Model ?? "",
        ExcelHostField.Firmware => host.Info.Firmware ?? "",
        ExcelHostField.Location => host.Info.Location ?? "",
        ExcelHostField.Comment => host.Info.TargetComment ?? "",
        _ => ""
    };

    private static string Cell(IReadOnlyList<string> row, int column)
        => column >= 0 && column < row.Count ? (row[column] ?? "").Trim() : "";
}
