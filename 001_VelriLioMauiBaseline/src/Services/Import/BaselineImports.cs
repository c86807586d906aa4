using System.Text.Json;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services.Import;

/// <summary>One row of an imported file.</summary>
public sealed class HostInfoImportRow
{
    /// <summary>Column name → trimmed cell value; only the columns that were filled in.</summary>
    public required IReadOnlyDictionary<string, string> Values { get; init; }
}

/// <summary>What an import run actually did, and what needs a human look.</summary>
public sealed class HostInfoImportResult
{
    /// <summary>Hosts that matched, whether or not any of their fields changed.</summary>
    public required int HostsUpdated { get; init; }

    /// <summary>The Hostname values no host matched — surfaced, never dropped silently.</summary>
    public required IReadOnlyList<string> HostsNotFound { get; init; }
}

/// <summary>Bulk host-info import: a workbook or CSV rather than one host at a time.</summary>
/// <remarks>
/// <para>
/// Built for the whole-network inventory sheet a network team maintains once and the
/// assessment team then re-keys host by host. Rows match on Hostname — the same name the
/// .ckl files carry — and only the fields the import has a value for are written, so a
/// partial sheet never wipes data it doesn't cover.
/// Spreadsheet/CSV *reading* lives in the app's own presentation layer; this class stays
/// pure so it is unit-testable and reusable.
/// </para>
/// </remarks>
public static class HostInfoImport
{
    /// <summary>The one column every import row needs; the rest are optional.</summary>
    public const string HostnameColumn = "Hostname";

    /// <summary>
    /// Order here sets the template's column order after Hostname; adding a column only needs an
    /// entry here to be validated, templated and applied.
    /// </summary>
    private static readonly (string Column, Action<HostInfo, string> Set)[] FieldColumns =
    {
        ("HostIP", (info, v) => info.Ip = v),
        ("HostMAC", (info, v) => info.Mac = v),
        ("HostFQDN", (info, v) => info.Fqdn = v),
        ("Target Comment", (info, v) => info.TargetComment = v),
        ("OS", (info, v) => info.Os = v),
        ("Manufacturer", (info, v) => info.Manufacturer = v),
        ("Model Number", (info, v) => info.Model = v),
        ("Firmware Version", (info, v) => info.Firmware = v),
        ("IA or IA enabled?", (info, v) => info.IaEnabled = v),
        ("NSA Approved Process Status", (info, v) => info.Nsa = v),
        ("Virtual", (info, v) => info.Virtual = v),
    };

    /// <summary>
    /// Every column an import understands, in the order a template carries them.
    /// One source for both the validator and the template builder, so the two can never drift.
    /// </summary>
    public static IReadOnlyList<string> ExpectedColumns { get; } =
        [HostnameColumn, .. FieldColumns.Select(c => c.Column)];

    /// <summary>
    /// Required columns the sheet didn't carry — checked before any matching, so a sheet that
    /// isn't in this shape is rejected as a whole instead of quietly half-applied.
    /// </summary>
    public static IReadOnlyList<string> FindMissingColumns(IEnumerable<string> headers)
    {
        // Header comparison ignores case, matching how TryGetValue reads the cells.
        var present = new HashSet<string>(headers, StringComparer.OrdinalIgnoreCase);
        // Hostname is listed as missing like any other column, so an empty result means every
        // expected header is present.
        return [.. ExpectedColumns.Where(c => !present.Contains(c))];
    }

    public static HostInfoImportResult Apply(BaselineDocument document, IEnumerable<HostInfoImportRow> rows)
    {
        // A set, not a counter: two rows naming the same host count it once, e.g. three rows
        // hitting two hosts give HostsUpdated = 2. Later rows overwrite earlier ones field by
        // field.
        var updated = new HashSet<BaselineHost>();
        var notFound = new List<string>();

        foreach (var row in rows)
        {
            // Rows with no Hostname, or a blank one, are skipped without being reported as not
            // found.
            if (!TryGetValue(row, HostnameColumn, out var hostname) || string.IsNullOrWhiteSpace(hostname))
                continue;

            var host = BaselineOperations.FindHost(document, hostname);
            if (host is null)
            {
                // Duplicates are kept, so a name repeated in the sheet appears once per row here.
                notFound.Add(hostname.Trim());
                continue;
            }

            foreach (var (column, set) in FieldColumns)
            {
                // Only columns the row actually carries are written, so a partial sheet leaves the
                // other fields as they were.
                if (TryGetValue(row, column, out var value))
                    set(host.Info, value);
            }

            updated.Add(host);
        }

        return new HostInfoImportResult { HostsUpdated = updated.Count, HostsNotFound = notFound };
    }

    private static bool TryGetValue(HostInfoImportRow row, string column, out string value)
    {
        // Case-insensitive reads — the column may arrive "hostname".
        foreach (var pair in row.Values)
            if (string.Equals(pair.Key, column, StringComparison.OrdinalIgnoreCase))
            { value = pair.Value ?? ""; return true; }
        // A column that is absent reports false, so its field is left untouched; a present but
        // empty cell still reports true and writes "" over the field.
        value = "";
        return false;
    }
}

/// <summary>
/// Imports the system profile from an OSCAL System Security Plan (JSON), so a profile
/// produced for one package can be pulled straight into the project it belongs to.
/// </summary>
/// <remarks>
/// Keyed on the stable "name" tokens of the <c>&lt;prop&gt;</c> name/value pairs
/// (DisplaySystemId, DitprId, …) rather than on positional paths, so an SSP hand-edited or
/// regenerated still imports. Only fields present in the file apply.
/// </remarks>
public static class OscalSspImport
{
    /// <param name="Applied">Human-readable names of the fields that were set.</param>
    public sealed record Result(int FieldsApplied, IReadOnlyList<string> Applied);

    /// <summary>Parses the SSP and overwrites the matching <see cref="SystemInfo"/> fields.</summary>
    public static Result Apply(string json, SystemInfo target)
    {
        // Malformed JSON throws JsonException here, before anything on target is touched.
        using var doc = JsonDocument.Parse(json);

        // Both root checks run before any assignment, so a file of the wrong shape fails without a
        // partial update.
        if (!doc.RootElement.TryGetProperty("system-security-plan", out var ssp))
            throw new InvalidDataException(
                "This file is not an OSCAL System Security Plan (no \"system-security-plan\" root element).");
        if (!ssp.TryGetProperty("system-characteristics", out var characteristics))
            throw new InvalidDataException("The OSCAL SSP has no \"system-characteristics\" section.");

        var props = ReadProps(characteristics);
        var applied = new List<string>();

        void Set(string label, string? value, Action<string> assign)
        {
            // Blank or whitespace values never overwrite an existing profile field and are not
            // listed in Applied.
            if (string.IsNullOrWhiteSpace(value)) return;
            assign(value.Trim());
            applied.Add(label);
        }

        Set("System Name", GetString(characteristics, "system-name"), v => target.SystemName = v);
        Set("Description", GetString(characteristics, "description"), v => target.Description = v);
        // Each SystemInfo field is fed by a fixed prop name, looked up regardless of case.
        Set("eMASS ID", props.GetValueOrDefault("DisplaySystemId"), v => target.EmassId = v);
        Set("DITPR ID", props.GetValueOrDefault("DitprId"), v => target.DitprId = v);
        Set("DITPR-DON ID", props.GetValueOrDefault("DitprDonId"), v => target.DitprDonId = v);
        Set("VRAM ID", props.GetValueOrDefault("VramId"), v => target.VramId = v);

        return new Result(applied.Count, applied);
    }

    /// <summary>
    /// Non-string values such as numbers or objects read as absent rather than throwing.
    /// </summary>
    private static string? GetString(JsonElement element, string name)
        => element.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString()
            : null;

    /// <summary>The SSP's name/value <c>&lt;prop&gt;</c> pairs.</summary>
    private static Dictionary<string, string> ReadProps(JsonElement characteristics)
    {
        var bag = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // A missing or non-array "props" yields an empty bag, so only system-name and description
        // can apply.
        if (!characteristics.TryGetProperty("props", out var props) || props.ValueKind != JsonValueKind.Array)
            return bag;

        foreach (var prop in props.EnumerateArray())
        {
            var name = GetString(prop, "name");
            var value = GetString(prop, "value");
            // A prop whose value is not a JSON string is dropped, and a repeated name keeps the
            // last one seen.
            if (!string.IsNullOrWhiteSpace(name) && value is not null) bag[name] = value;
        }

        return bag;
    }
}
