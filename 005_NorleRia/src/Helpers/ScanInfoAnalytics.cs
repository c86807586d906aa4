/*
 * Builds the Scan Information tab's table. Live finding rows are grouped by file path, and each
 * group becomes one row holding its report name, host and finding counts, port range, latest scan
 * date, parsed Scan Information fields and a business-rule result. Host flags and missing plugin
 * attributes are computed once for the whole table by ScanComplianceRules, then looked up for each
 * file. Evaluate combines them with the port range, scan date and plugin feed date to produce the
 * issues text. The scan dates gathered in the loop give the date range returned with the table.
 */
using System.Data;
using System.Globalization;

namespace NorleRia.Helpers;

/// <summary>One "label : value" line of the Nessus Scan Information plugin's output.</summary>
public sealed record ScanInfoField(string Label, string Value);

/// <summary>
/// The dashboard's Scan Information tab: one row per scan file with its hosts, findings, policy
/// and its verdict against the business rules, plus the scans' date range.
/// </summary>
public static class ScanInfoAnalytics
{
    public sealed record Result(DataTable Table, string DateRange);

    public static Result Build(DataTable vulns, BusinessRuleOptions rules)
    {
        var table = new DataTable("ScanInfo");
        foreach (var c in new[] { "Scan Name", "Compliance", "Issues" }) table.Columns.Add(c, typeof(string));
        foreach (var c in new[] { "Hosts", "Findings", "Critical", "High" }) table.Columns.Add(c, typeof(int));
        table.Columns.Add("Port Range", typeof(string));
        table.Columns.Add("Scan Date", typeof(DateTime));
        foreach (var c in new[] { "Credentialed Checks", "Policy", "Scan Info", "Filename/Path" }) table.Columns.Add(c, typeof(string));

        // Deleted rows are skipped because reading a deleted DataRow's current values throws; the
        // compliance helpers filter the same way, so their keys match these groups.
        var live = vulns.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToList();
        var flags = ScanComplianceRules.ComputeHostFlags(vulns);
        var missing = ScanComplianceRules.ComputeMissingPluginAttributes(vulns);
        var dates = new List<DateTime>();
        // Grouping is case-insensitive and a null path becomes "", the same keys flags and missing
        // use, so GetValueOrDefault finds each file's entry.
        foreach (var file in live.GroupBy(r => r.Field<string>("Filename/Path") ?? "", StringComparer.OrdinalIgnoreCase))
        {
            var rows = file.ToList();
            // Returns the first non-blank value of a column across the file's rows, or "" when all
            // are blank; a DBNull cell stringifies to "" and so counts as blank.
            string First(string column) => rows.Select(r => r[column]?.ToString()).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? "";
            // OfType skips DBNull cells; with no date at all, DefaultIfEmpty makes Max return
            // default(DateTime), i.e. MinValue, which Evaluate reads as unknown and the row stores
            // as DBNull.
            var scanDate = rows.Select(r => r["Scan Date"]).OfType<DateTime>().DefaultIfEmpty().Max();
            var info = First("Scan Info");
            var fields = FieldsFor(info);
            string Field(string label) => fields.FirstOrDefault(f => f.Label.Equals(label, StringComparison.OrdinalIgnoreCase))?.Value ?? "";
            // The feed version must be exactly 12 digits (year, month, day, hour, minute); any
            // other text leaves the plugin date null, reported as unknown when a gap limit is set.
            DateTime? pluginDate = DateTime.TryParseExact(Field("Plugin feed version"), "yyyyMMddHHmm",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var feed) ? feed : null;
            // A file missing from flags yields (false, false), so neither host rule adds an issue.
            var (uncredentialed, badStatus) = flags.GetValueOrDefault(file.Key);
            // The verdict Evaluate returns is dropped; the row shows "Compliant" or "Issues" based
            // on whether the issues text is empty. The format flags are left at false, so the
            // all-ports rule applies to every file when enabled.
            var (_, issues) = ScanComplianceRules.Evaluate(rules, First("Port Range"), scanDate, pluginDate, DateTime.Now,
                uncredentialed, badStatus, missing.GetValueOrDefault(file.Key));
            // Informational and blank severities are not counted as findings.
            var findings = rows.Where(r => r.Field<string>("Nessus Severity") is "Critical" or "High" or "Medium" or "Low").ToList();
            if (scanDate != default) dates.Add(scanDate);
            table.Rows.Add(First("Report Name"), issues.Length == 0 ? ScanComplianceRules.Compliant : "Issues", issues,
                rows.Select(AssetScans.AssetOf).Distinct(StringComparer.OrdinalIgnoreCase).Count(), findings.Count,
                findings.Count(r => r.Field<string>("Nessus Severity") == "Critical"),
                findings.Count(r => r.Field<string>("Nessus Severity") == "High"),
                First("Port Range"), scanDate == default ? DBNull.Value : scanDate,
                Field("Credentialed checks"), Field("Scan policy used"), info, file.Key);
        }

        // For example, two scans on the same day give one date, while scans on different days give
        // "min – max".
        var range = dates.Count == 0 ? "—"
            : dates.Min().Date == dates.Max().Date ? dates.Min().ToString("yyyy-MM-dd")
            : $"{dates.Min():yyyy-MM-dd} – {dates.Max():yyyy-MM-dd}";
        return new Result(table, range);
    }

    /// <summary>The "label : value" lines of a Scan Information output, in order; other lines are skipped.</summary>
    public static IReadOnlyList<ScanInfoField> FieldsFor(string? scanInfo) =>
        (scanInfo ?? "").Split('\n')
            .Select(line => line.Split(" : ", 2))
            .Where(parts => parts.Length == 2 && parts[0].Trim().Length > 0)
            .Select(parts => new ScanInfoField(parts[0].Trim(), parts[1].Trim()))
            .ToList();
}
