/*
 * Applies spreadsheet rows, already split into cells, to a baseline document as host records, and
 * guesses from header text which column feeds which host field. GuessMappings produces the
 * field-to-column map that Apply consumes, and Apply throws unless that map has a Hostname entry.
 * Each row is matched to a host by name, and non-empty mapped cells overwrite that host's info
 * fields. An ACAS battery can optionally be added. The result class reports created, updated and
 * skipped counts.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services.Import;

/// <summary>Counts from applying spreadsheet rows as host updates.</summary>
public sealed class ExcelHostImportResult
{
    public required int HostsCreated { get; init; }
    public required int HostsUpdated { get; init; }
    public required int RowsSkipped { get; init; }
    public required int BatteriesAdded { get; init; }

    /// <summary>
    /// Counts hosts touched by at least one row; skipped rows are not part of it.
    /// </summary>
    public int HostsImported => HostsCreated + HostsUpdated;
}

/// <summary>
/// Applies mapped spreadsheet rows to a <see cref="BaselineDocument"/> as host
/// updates.
/// </summary>
public static class ExcelHostImport
{
    public static ExcelHostImportResult Apply(
        BaselineDocument document,
        IEnumerable<IReadOnlyList<string>> rows,
        IReadOnlyDictionary<ExcelHostField, int> columnMap,
        bool addAcasBattery)
    {
        if (!columnMap.TryGetValue(ExcelHostField.Hostname, out var hostnameColumn))
            throw new ArgumentException("A Hostname column mapping is required.", nameof(columnMap));

        // These are sets rather than counters, so several rows that resolve to the same host
        // object count that host once.
        var created = new HashSet<BaselineHost>();
        var updated = new HashSet<BaselineHost>();
        var skipped = 0;
        var batteriesAdded = 0;

        foreach (var row in rows)
        {
            var hostname = Cell(row, hostnameColumn);
            // Rows with a blank hostname cell are skipped, including rows that end before the
            // hostname column.
            if (hostname.Length == 0)
            {
                skipped++;
                continue;
            }

            var existing = BaselineOperations.FindHost(document, hostname);
            // A host found by FindHost goes to the updated set; otherwise the host from
            // GetOrAddHost is recorded as created.
            var host = existing ?? BaselineOperations.GetOrAddHost(document, hostname);
            (existing is null ? created : updated).Add(host);

            foreach (var (field, column) in columnMap)
            {
                if (field == ExcelHostField.Hostname)
                    continue;

                var value = Cell(row, column);
                // Empty cells leave the existing value in place, so a sparse row cannot blank a
                // field. When several rows name one host, the last non-empty value wins.
                if (value.Length > 0)
                    SetField(host.Info, field, value);
            }

            // Hosts that already report ACAS are not given another battery.
            if (addAcasBattery && !BaselineOperations.HasAcas(host))
            {
                BaselineOperations.AddBattery(host, BaselineOperations.CreateAcasEntry());
                batteriesAdded++;
            }
        }

        // A host created by one row and updated by a later row is "created", not both.
        updated.ExceptWith(created);

        return new ExcelHostImportResult
        {
            HostsCreated = created.Count,
            HostsUpdated = updated.Count,
            RowsSkipped = skipped,
            BatteriesAdded = batteriesAdded,
        };
    }

    /// <summary>
    /// Best-effort column mapping from spreadsheet header text. Substring match
    /// over a normalised header (lower-cased, non-alphanumerics stripped), first
    /// match wins, and each column is claimed once so "Host IP" binds Ip rather
    /// than Hostname.
    /// </summary>
    public static IReadOnlyDictionary<ExcelHostField, int> GuessMappings(IReadOnlyList<string> headers)
    {
        var normalized = headers.Select(Normalize).ToList();
        var map = new Dictionary<ExcelHostField, int>();
        var claimed = new HashSet<int>();

        // Scans columns left to right and takes the first unclaimed one whose normalised header
        // matches. If none matches, the field is left out of the map, so a missing Hostname match
        // makes Apply throw.
        void Claim(ExcelHostField field, Func<string, bool> matches)
        {
            for (var i = 0; i < normalized.Count; i++)
            {
                if (claimed.Contains(i) || !matches(normalized[i]))
                    continue;

                map[field] = i;
                claimed.Add(i);
                return;
            }
        }

        // Most specific tokens first so the looser ones do not steal columns.
        Claim(ExcelHostField.Fqdn, h => h.Contains("fqdn") || h.Contains("dns"));
        Claim(ExcelHostField.Mac, h => h.Contains("mac"));
        // "Host IP" normalises to "hostip", so this rule claims that column before the Hostname
        // rule sees it. The StartsWith and EndsWith tests also catch headers such as "ipv4".
        Claim(ExcelHostField.Ip, h => h == "ip" || h.StartsWith("ip") || h.EndsWith("ip") || h.Contains("ipaddress") || h.Contains("hostip"));
        Claim(ExcelHostField.Hostname, h => h.Contains("hostname") || h.Contains("host") || h == "name" || h.Contains("assetname") || h.Contains("computer"));
        Claim(ExcelHostField.Os, h => h == "os" || h.StartsWith("os") || h.Contains("operating"));
        // This runs after Os, so "OS Type" (normalised to "ostype") is already taken by Os. The
        // bare "type" token then picks up any remaining column containing it.
        Claim(ExcelHostField.AssetType, h => h.Contains("assettype") || h.Contains("type"));
        Claim(ExcelHostField.Manufacturer, h => h.Contains("manufacturer") || h.Contains("vendor") || h.Contains("make"));
        Claim(ExcelHostField.Model, h => h.Contains("model"));
        Claim(ExcelHostField.Firmware, h => h.Contains("firmware"));
        Claim(ExcelHostField.Location, h => h.Contains("location") || h.Contains("site"));
        Claim(ExcelHostField.Comment, h => h.Contains("comment") || h.Contains("note"));

        return map;
    }

    private static void SetField(HostInfo info, ExcelHostField field, string value)
    {
        // There is no case for Hostname, so a Hostname entry has no effect here. Comment is stored
        // in TargetComment.
        switch (field)
        {
            case ExcelHostField.Ip: info.Ip = value; break;
            case ExcelHostField.Mac: info.Mac = value; break;
            case ExcelHostField.Fqdn: info.Fqdn = value; break;
            case ExcelHostField.Os: info.Os = value; break;
            case ExcelHostField.AssetType: info.AssetType = value; break;
            case ExcelHostField.Manufacturer: info.Manufacturer = value; break;
            case ExcelHostField.Model: info.Model = value; break;
            case ExcelHostField.Firmware: info.Firmware = value; break;
            case ExcelHostField.Location: info.Location = value; break;
            case ExcelHostField.Comment: info.TargetComment = value; break;
        }
    }

    /// <summary>
    /// Negative or out-of-range columns and null cells read as an empty string; other values are
    /// trimmed.
    /// </summary>
    private static string Cell(IReadOnlyList<string> row, int column)
        => column >= 0 && column < row.Count ? (row[column] ?? "").Trim() : "";

    /// <summary>
    /// Keeps only letters and digits and lower-cases them, so "MAC Address" becomes "macaddress"; a
    /// null header becomes empty.
    /// </summary>
    private static string Normalize(string header)
        => new string((header ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
}
