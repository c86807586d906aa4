using System.Text;
using System.Text.Json;
using System.Xml;
using NorleRia.Services;

namespace NorleRia.Helpers;

/// <summary>
/// The reference data the CCI / CWE columns are built from:
/// <list type="bullet">
/// <item>the CWE to CCI mapping (cwe-cci.json);</item>
/// <item>the DISA CCI list (cci-list.json) for each CCI's definition and its Rev 5
///       control, and the CCI to Access Procedure map (ccitorev5ap.xml).</item>
/// </list>
/// A copy in the app data folder takes precedence over the one packaged with the app.
/// </summary>
public static class CciData
{
    public const string ListFileName = "cci-list.json";
    public const string MapFileName = "cwe-cci.json";
    public const string Rev5Title = "NIST SP 800-53 Revision 5";
    public const string ApFileName = "ccitorev5ap.xml";

    /// <summary>Appended to a cell whose value is a default selection.</summary>
    public const string DefaultMarker = " (default)";

    /// <summary>The loaded CCI list's metadata; null when none was loaded.</summary>
    public static ReferenceMeta? ListMeta { get; private set; }

    /// <summary>The loaded mapping's metadata; null when none was loaded.</summary>
    public static ReferenceMeta? MapMeta { get; private set; }

    /// <summary>
    /// Off - no CWE maps to any CCI, so the CCI columns stay empty.
    /// </summary>
    public static bool Enabled { get; set; } = true;

    private static Dictionary<string, CciEntry> _ccis = new(StringComparer.OrdinalIgnoreCase);
    private static Dictionary<string, List<string>> _cweToCci =
        new(StringComparer.OrdinalIgnoreCase);
    private static Dictionary<string, List<string>> _cciToAps =
        new(StringComparer.OrdinalIgnoreCase);
    private static readonly string Dot = " · ";

    // ---------------------------------------------------------------------
    // Loading
    // ---------------------------------------------------------------------
    /// <summary>The user's CCI list, if any; otherwise the one packaged with the app.</summary>
    public static string ListOverridePath(IResourceLoader res) =>
        Path.Combine(res.AppDataDirectory, ListFileName);

    /// <summary>The user's mapping, if any; otherwise the one packaged with the app.</summary>
    public static string MapOverridePath(IResourceLoader res) =>
        Path.Combine(res.AppDataDirectory, MapFileName);

    /// <summary>
    /// Loads both files and the AP map. Safe to call again, e.g. after an import.
    /// A missing or unreadable file leaves its data empty rather than failing.
    /// </summary>
    public static async Task LoadAsync(IResourceLoader res)
    {
        var list = await ReadAsync<CciListFile>(
            res, ListOverridePath(res), ListFileName);
        // The deserialized dictionary is copied into a case-insensitive one, and the field is
        // swapped for a new dictionary rather than cleared and refilled.
        _ccis = new Dictionary<string, CciEntry>(list?.Items
            ?? new Dictionary<string, CciEntry>(), StringComparer.OrdinalIgnoreCase);
        ListMeta = list?.Meta;

        var map = await ReadAsync<CweCciFile>(
            res, MapOverridePath(res), MapFileName);
        _cweToCci = new Dictionary<string, List<string>>(map?.Items
            ?? new Dictionary<string, List<string>>(), StringComparer.OrdinalIgnoreCase);
        MapMeta = map?.Meta;

        try
        {
            // The AP map is always read from the package; no copy in the app data folder is
            // consulted.
            await using var stream = await res.OpenPackagedFileAsync(ApFileName);
            UseApMap(ReadApMap(stream));
        }
        catch
        {
            // the map is reference data, not startup's problem; the AP columns stay empty
        }
    }

    /// <summary>
    /// Reads CCI to Access Procedure pairs out of ccitorev5ap.xml. A CCI can name
    /// more than one AP, so a repeated element appends rather than replaces.
    /// </summary>
    public static Dictionary<string, List<string>> ReadApMap(Stream xml)
    {
        var doc = System.Xml.Linq.XDocument.Load(xml);
        var map = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in doc.Descendants("cci"))
        {
            // trim both the CCI id and the AP value
            var id = ((string?)item.Attribute("id"))?.Trim();
            // A cci element without an id, or with a blank one, is skipped.
            if (string.IsNullOrEmpty(id)) continue;
            foreach (var ap in item.Elements("ap"))
            {
                var name = ap.Value.Trim();
                // An empty ap element is ignored.
                if (name.Length == 0) continue;
                // A CCI listed under several cci elements gathers all their APs under one key. The
                // same AP name is added only once per CCI, compared case-insensitively.
                if (!map.TryGetValue(id, out var aps))
                    map[id] = aps = [];
                if (!aps.Contains(name, StringComparer.OrdinalIgnoreCase))
                    aps.Add(name);
            }
        }
        return map;
    }

    /// <summary>Installs an AP map (LoadAsync calls this too).</summary>
    public static void UseApMap(Dictionary<string, List<string>> map) =>
        _cciToAps = new Dictionary<string, List<string>>(map, StringComparer.OrdinalIgnoreCase);

    private static async Task<T?> ReadAsync<T>(
        IResourceLoader res, string overridePath, string packaged) where T : class
    {
        try
        {
            // When an app data copy exists it alone is read, so if it is unreadable the result is
            // null and the packaged copy is not tried.
            if (File.Exists(overridePath))
            {
                await using var s = File.OpenRead(overridePath);
                return await JsonSerializer.DeserializeAsync<T>(s);
            }
            await using var packagedStream = await res.OpenPackagedFileAsync(packaged);
            return await JsonSerializer.DeserializeAsync<T>(packagedStream);
        }
        catch
        {
            return null;
        }
    }

    // ---------------------------------------------------------------------
    // Importing the raw files (Options, Reference Data)
    // ---------------------------------------------------------------------
    /// <summary>
    /// Replaces the CCI list with DISA's published XML. Validated whole before
    /// anything is written, so a wrong or corrupt file leaves the current list untouched.
    /// </summary>
    public static async Task ImportCciListAsync(IResourceLoader res, string sourcePath)
    {
        var parsed = await Task.Run(() => DistillCciList(sourcePath));
        // An empty result throws before WriteAsync, so the file in use is never overwritten with
        // an empty list.
        if (parsed.Items.Count == 0)
            throw new InvalidDataException(
                "No CCIs found - is this DISA's CCI List XML?");

        await WriteAsync(ListOverridePath(res), parsed);
        // The data is reloaded so the in-memory lookups match the file just written.
        await LoadAsync(res);
    }

    /// <summary>
    /// Replaces the CWE to CCI mapping, validated whole before anything is written.
    /// </summary>
    public static async Task ImportMappingAsync(IResourceLoader res, string sourcePath)
    {
        var parsed = await Task.Run(() => DistillMapping(sourcePath));
        if (parsed.Items.Count == 0)
            throw new InvalidDataException(
                "No CWE mappings found - is this the CWE to CCI traceability JSON?");

        await WriteAsync(MapOverridePath(res), parsed);
        await LoadAsync(res);
    }

    private static async Task WriteAsync<T>(string path, T file)
    {
        // write-then-move, so a crash mid-write cannot corrupt the active file
        var temp = path + ".tmp";
        // The using block closes the temp file before the move; an open file could block
        // File.Move.
        await using (var s = File.Create(temp))
            await JsonSerializer.SerializeAsync(s, file);
        // The old file is replaced only after serialization has finished; a failed write leaves
        // the .tmp file behind and the active file unchanged.
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>
    /// DISA's CCI List XML → the app's shape: each CCI's definition and control,
    /// with the list's version and publish date.
    /// </summary>
    public static CciListFile DistillCciList(string sourcePath)
    {
        // A file carrying a DTD makes XmlReader throw instead of being parsed.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
        System.Xml.Linq.XDocument doc;
        using (var reader = XmlReader.Create(sourcePath, settings))
            doc = System.Xml.Linq.XDocument.Load(reader);

        var root = doc.Root ?? throw new InvalidDataException("The file is empty.");
        // Element names take the root's namespace, so the file matches whatever namespace it
        // declares.
        var ns = root.Name.Namespace;
        var ccis = new Dictionary<string, CciEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in root.Descendants(ns + "cci_item"))
        {
            var id = (string?)item.Attribute("id");
            if (string.IsNullOrWhiteSpace(id)) continue;
            // the Rev 5 reference when there is one, otherwise the last one listed
            var refs = item.Element(ns + "references")?.Elements(ns + "reference").ToList()
                ?? [];
            // The title must match Rev5Title exactly. With no references at all, rev5 is null and
            // Control becomes "".
            var rev5 = refs.FirstOrDefault(r =>
                (string?)r.Attribute("title") == Rev5Title)
                ?? refs.LastOrDefault();
            ccis[id.Trim()] = new CciEntry
            {
                Definition = item.Element(ns + "definition")?.Value.Trim() ?? "",
                Control = ((string?)rev5?.Attribute("index"))?.Trim() ?? "",
            };
        }

        var meta = root.Element(ns + "metadata");
        var file = new CciListFile
        {
            Meta = new ReferenceMeta
            {
                Source = "DISA CCI List",
                Version = meta?.Element(ns + "version")?.Value.Trim() ?? "",
                Date = meta?.Element(ns + "publishdate")?.Value.Trim() ?? "",
                Count = ccis.Count,
            },
            Items = ccis,
        };
        return file;
    }

    /// <summary>
    /// The CWE to CCI traceability JSON → the app's shape: each CWE's primary CCI
    /// followed by its distinct secondary ones, with the source's metadata.
    /// </summary>
    public static CweCciFile DistillMapping(string sourcePath)
    {
        // a string member, tolerating its absence or a wrong type
        static string Str(JsonElement parent, string prop) =>
            parent.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() ?? ""
                : "";

        using var stream = File.OpenRead(sourcePath);
        using var doc = JsonDocument.Parse(stream);
        var root = doc.RootElement;

        var items = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        if (root.TryGetProperty("mappings", out var mappings) &&
            mappings.ValueKind == JsonValueKind.Object)
        {
            foreach (var item in mappings.EnumerateObject())
            {
                // "CWE-79" and "79" both normalise to "79", so a later entry with the same number
                // replaces the earlier one.
                var cwe = Norm(item.Name);
                if (cwe.Length == 0) continue;
                var ccis = new List<string>();
                // The primary CCI goes first; secondaries follow, skipping any already in the
                // list, compared case-insensitively.
                if (item.Value.TryGetProperty("primary", out var primary) &&
                    LeafCci(primary) is { } first)
                    ccis.Add(first);
                if (item.Value.TryGetProperty("secondary", out var secondary) &&
                    secondary.ValueKind == JsonValueKind.Array)
                    foreach (var n in secondary.EnumerateArray())
                        if (LeafCci(n) is { } c && !ccis.Contains(c, StringComparer.OrdinalIgnoreCase))
                            ccis.Add(c);
                // A CWE that yields no CCI is left out of the map entirely.
                if (ccis.Count > 0)
                    items[cwe] = ccis;
            }
        }

        // A missing metadata member leaves a default JsonElement, whose ValueKind is Undefined, so
        // the checks below give "".
        var m = root.TryGetProperty("metadata", out var rootMeta) ? rootMeta : default;
        var file = new CweCciFile
        {
            Meta = new ReferenceMeta
            {
                Source = "CWE to CCI",
                // tolerant of metadata absent or of non-string members
                Version = m.ValueKind == JsonValueKind.Object
                    ? $"CWE {Str(m, "cweVersion")}, CCI {Str(m, "cciVersion")}".Trim()
                    : "",
                Date = m.ValueKind == JsonValueKind.Object ? Str(m, "generated") : "",
                Count = items.Count,
            },
            Items = items,
        };

        return file;
    }

    /// <summary>A mapping value {"cci": ...}'s trimmed CCI; null otherwise.</summary>
    internal static string? LeafCci(JsonElement e) =>
        e.ValueKind == JsonValueKind.Object
        && e.TryGetProperty("cci", out var c)
        && c.GetString() is { Length: > 0 } cci
            ? cci.Trim()
            : null;

    /// <summary>"CWE-121" → "121"; "120" → "120". Empty if not numeric.</summary>
    private static string Norm(string cwe)
    {
        var s = (cwe ?? "").Trim();
        if (s.StartsWith("CWE-", StringComparison.OrdinalIgnoreCase)) s = s[4..];
        // leading digits count only when followed by nothing or whitespace
        var digits = new string(s.TakeWhile(char.IsDigit).ToArray());
        if (digits.Length == 0) return "";
        // Leading digits count only when followed by nothing or whitespace: "CWE-121" gives "121",
        // "121 stack" gives "121", "121a" and "CWE121" give "".
        if (digits.Length != s.Length && !char.IsWhiteSpace(s[digits.Length])) return "";
        return digits;
    }

    // ---------------------------------------------------------------------
    // Lookups
    // ---------------------------------------------------------------------
    /// <summary>A CCI's definition and Rev 5 control, or null if the list does not have it.</summary>
    public static CciEntry? Get(string cci) =>
        _ccis.TryGetValue(cci.Trim(), out var e) ? e : null;

    /// <summary>CCI to Access Procedures; empty when the CCI is unmapped.</summary>
    public static IReadOnlyList<string> ApsFor(string cci) =>
        !string.IsNullOrWhiteSpace(cci) && _cciToAps.TryGetValue(cci.Trim(), out var v)
            ? v
            : [];

    /// <summary>The distinct Access Procedures across the whole map.</summary>
    public static IReadOnlyCollection<string> AllAps() =>
        _cciToAps.Values.SelectMany(v => v).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>The roll-up for a set of CCIs: distinct APs, in encounter order.</summary>
    public static string ApText(IEnumerable<string> ccis)
    {
        // Example: if A has APs [x, y] and B has [y, z], ApText([A, B]) gives "x, y, z".
        var distinct = new List<string>();
        foreach (var cci in ccis)
            foreach (var ap in ApsFor(cci))
                if (!distinct.Contains(ap, StringComparer.OrdinalIgnoreCase))
                    distinct.Add(ap);
        return string.Join(", ", distinct);
    }

    /// <summary>A CWE cell's values, in the order they were listed.</summary>
    public static IEnumerable<string> SplitCwes(string? cweColumn) =>
        (cweColumn ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>A CCI cell's values, in the order they were listed.</summary>
    public static IEnumerable<string> SplitCcis(string? cciColumn) =>
        (cciColumn ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>A selection's CCIs, in first-encounter order, distinct across the CWEs.</summary>
    public static List<string> CcisFor(IEnumerable<string> cwes)
    {
        var ccis = new List<string>();
        // When disabled, no CWE maps to anything, so Cells returns empty and CellsOrDefault
        // returns before applying defaults.
        if (!Enabled) return ccis;
        foreach (var raw in cwes)
        {
            // Each raw value is normalised with Norm, so "CWE-79" and "79" look up the same key.
            if (_cweToCci.TryGetValue(Norm(raw), out var set))
                foreach (var cci in set)
                    if (!ccis.Contains(cci, StringComparer.OrdinalIgnoreCase))
                        ccis.Add(cci);
        }
        return ccis;
    }

    /// <summary>
    /// The CCI columns for a set of CWEs; when none of them maps to a CCI, the
    /// default CCIs chosen by the patch publication date, marked as defaults.
    /// </summary>
    public static (string Cci, string Ap, string Detail) CellsOrDefault(
        IEnumerable<string> cwes, string? patchPublicationDate)
    {
        var cells = Cells(cwes);
        // Defaults are used only when the CWEs map to nothing and mapping is enabled.
        if (cells.Cci.Length > 0 || !Enabled) return cells;

        var list = DefaultCcis.For(patchPublicationDate);
        var ccis = SplitCcis(list).ToList();
        var ap = ApText(ccis);
        var detail = new StringBuilder();
        foreach (var cci in ccis)
        {
            // Entries are separated by a blank line: two line breaks before every entry but the
            // first.
            if (detail.Length > 0) detail.AppendLine().AppendLine();
            AppendDetail(detail, cci);
        }
        detail.AppendLine().AppendLine()
            .Append("Default CCI: no CWE on this finding maps to a CCI. The default is set by whether the plugin has a ")
            .Append("patch publication date (Options, Reference Data, Default CCIs).");
        // The CCI cell always gets the marker. The AP cell gets it only when there is AP text, so
        // an empty AP cell stays empty.
        return (string.Join(", ", ccis) + DefaultMarker,
                ap.Length > 0 ? ap + DefaultMarker : "",
                detail.ToString());
    }

    /// <summary>
    /// The (CCIs, Access Procedures, Details) cells for the grid: every CCI the CWEs
    /// carry, each with its control and AP; all empty when the CWEs have none mapped.
    /// </summary>
    public static (string Cci, string Ap, string Detail) Cells(IEnumerable<string> cwes)
    {
        var ccis = CcisFor(cwes);
        if (ccis.Count == 0) return ("", "", "");
        var detail = new StringBuilder();
        foreach (var cci in ccis)
        {
            if (detail.Length > 0) detail.AppendLine().AppendLine();
            AppendDetail(detail, cci);
        }
        return (string.Join(", ", ccis), ApText(ccis), detail.ToString());
    }

    private static void AppendDetail(StringBuilder sb, string cci)
    {
        var entry = Get(cci);
        sb.Append(cci);
        // Layout: "cci · control · AP a, b", then the definition on the next line. A part that is
        // absent or empty is left out with its separator.
        if (entry is { Control.Length: > 0 }) sb.Append(Dot).Append(entry.Control);
        var aps = ApsFor(cci);
        if (aps.Count > 0) sb.Append(Dot).Append("AP ").Append(string.Join(", ", aps));
        if (entry is { Definition.Length: > 0 }) sb.AppendLine().Append(entry.Definition);
    }

    /// <summary>Whether a cell's value carries the default marker.</summary>
    public static bool IsDefault(string? cell) =>
        cell?.EndsWith(DefaultMarker, StringComparison.Ordinal) == true;
}
