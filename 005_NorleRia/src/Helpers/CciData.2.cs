/*
 * Keeps two case-insensitive lookup tables, CCI id to definition and control and CWE number to CCI
 * ids, and turns a finding's CWE list into CCI text for display. ImportCciListAsync and
 * ImportMappingAsync distill a source file, write the result as JSON to the app data directory and
 * call LoadAsync. LoadAsync reads the saved copy if it exists, otherwise the packaged file. Both
 * tables are static shared state, so Get, CcisFor and Cells return nothing until LoadAsync has
 * run. CcisFor also returns nothing while Enabled is false.
 */
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using NorleRia.Services;

namespace NorleRia.Helpers;

/// <summary>
/// Optional CWE→CCI overlay. Imported source data is distilled (the CCI List
/// down to definitions and controls, the traceability export down to its
/// mappings) and saved to the app data directory; loading prefers the saved
/// copy and falls back to the bundled one.
/// </summary>
public static class CciData
{
    public const string ListFileName = "cci-list.json";
    public const string MapFileName = "cwe-cci.json";
    public const string Rev5Title = "NIST SP 800-53 Revision 5";

    /// <summary>
    /// LoadAsync swaps in new dictionaries instead of editing these ones, so a reader holds either
    /// the old table or the new one.
    /// </summary>
    private static Dictionary<string, CciEntry> _ccis = new(StringComparer.OrdinalIgnoreCase);
    private static Dictionary<string, List<string>> _cweToCci = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// This is null when neither the saved copy nor the packaged file could be read.
    /// </summary>
    public static ReferenceMeta ListMeta { get; private set; }
    public static ReferenceMeta MapMeta { get; private set; }

    /// <summary>When false the overlay yields no CCIs.</summary>
    public static bool Enabled { get; set; } = true;

    public static string ListOverridePath(IResourceLoader res)
        => Path.Combine(res.AppDataDirectory, ListFileName);

    public static string MapOverridePath(IResourceLoader res)
        => Path.Combine(res.AppDataDirectory, MapFileName);

    /// <summary>
    /// If both sources fail, ReadAsync returns null and the tables end up empty. The
    /// JSON-deserialized dictionaries are copied into new ones with OrdinalIgnoreCase, which the
    /// serializer does not give them.
    /// </summary>
    public static async Task LoadAsync(IResourceLoader res)
    {
        CciListFile list = await ReadAsync<CciListFile>(res, ListOverridePath(res), ListFileName);
        _ccis = new(list?.Items ?? new(), StringComparer.OrdinalIgnoreCase);
        ListMeta = list?.Meta;

        CweCciFile map = await ReadAsync<CweCciFile>(res, MapOverridePath(res), MapFileName);
        _cweToCci = new(map?.Items ?? new(), StringComparer.OrdinalIgnoreCase);
        MapMeta = map?.Meta;
    }

    /// <summary>
    /// An unreadable saved copy falls back to the packaged file. If that also fails, the result is
    /// null instead of an exception, so callers must handle null.
    /// </summary>
    private static async Task<T> ReadAsync<T>(IResourceLoader res, string overridePath, string packaged) where T : class
    {
        if (File.Exists(overridePath))
        {
            try { await using FileStream fs = File.OpenRead(overridePath); return await JsonSerializer.DeserializeAsync<T>(fs); }
            catch { /* corrupt import - fall through to the bundled copy */ }
        }
        try
        {
            await using Stream s = await res.OpenPackagedFileAsync(packaged);
            return await JsonSerializer.DeserializeAsync<T>(s);
        }
        catch { return null; }
    }

    /// <summary>
    /// Distills DISA's CCI List XML down to what the tools use:
    /// definition + the SP 800-53 Rev 5 control ref.
    /// </summary>
    public static async Task ImportCciListAsync(IResourceLoader res, string sourcePath)
    {
        // Parsing runs on the thread pool so a large XML file does not block the caller while it
        // is read.
        CciListFile file = await Task.Run(() => DistillCciList(sourcePath));
        // The check comes before WriteAsync, so a file with no usable items leaves the existing
        // saved copy in place.
        if (file.Items.Count == 0)
            throw new InvalidDataException("No CCIs found - is this DISA's CCI List XML?");
        await WriteAsync(ListOverridePath(res), file);
        // The reload reads the override path first, so the file just written takes effect straight
        // away.
        await LoadAsync(res);
    }

    public static async Task ImportMappingAsync(IResourceLoader res, string sourcePath)
    {
        CweCciFile file = await Task.Run(() => DistillMapping(sourcePath));
        if (file.Items.Count == 0)
            throw new InvalidDataException("No CWE mappings found - is this the CWE to CCI traceability JSON?");
        await WriteAsync(MapOverridePath(res), file);
        await LoadAsync(res);
    }

    /// <summary>
    /// The JSON goes to a ".tmp" sibling first, and the target is replaced only after that write
    /// completes. A failed write therefore leaves the previous file whole.
    /// </summary>
    private static async Task WriteAsync<T>(string path, T file)
    {
        string temp = path + ".tmp";
        await using (FileStream fs = File.Create(temp))
            await JsonSerializer.SerializeAsync(fs, file);
        File.Move(temp, path, overwrite: true);
    }

    public static CciListFile DistillCciList(string sourcePath)
    {
        // With DtdProcessing.Prohibit, a document that contains a DTD makes XmlReader throw
        // instead of being parsed.
        XmlReaderSettings safe = new() { DtdProcessing = DtdProcessing.Prohibit };
        XDocument doc; using (XmlReader reader = XmlReader.Create(sourcePath, safe)) doc = XDocument.Load(reader);
        XElement root = doc.Root ?? throw new InvalidDataException("The file is empty.");
        // The namespace is taken from the root, so element lookups match whatever default
        // namespace the file declares.
        XNamespace ns = root.Name.Namespace;

        Dictionary<string, CciEntry> ccis = new(StringComparer.OrdinalIgnoreCase);
        foreach (XElement item in root.Descendants(ns + "cci_item"))
        {
            string id = (string)item.Attribute("id");
            if (string.IsNullOrWhiteSpace(id)) continue;

            List<XElement> refs = item.Element(ns + "references")?.Elements(ns + "reference").ToList() ?? new();
            // The reference whose title equals Rev5Title wins. Without one, the last reference is
            // used, and with no references the Control becomes "".
            XElement rel = refs.FirstOrDefault(r => (string)r.Attribute("title") == Rev5Title)
                        ?? refs.LastOrDefault();

            // When the same trimmed id appears more than once, the later item overwrites the
            // earlier one.
            ccis[id.Trim()] = new CciEntry
            {
                Definition = item.Element(ns + "definition")?.Value.Trim() ?? "",
                Control = ((string)rel?.Attribute("index"))?.Trim() ?? ""
            };
        }

        XElement meta = root.Element(ns + "metadata");
        return new CciListFile
        {
            Meta = new ReferenceMeta
            {
                Source = "DISA CCI List",
                Version = meta?.Element(ns + "version")?.Value.Trim() ?? "",
                Date = meta?.Element(ns + "publishdate")?.Value.Trim() ?? "",
                Count = ccis.Count
            },
            Items = ccis
        };
    }

    /// <summary>Distills the CWE to CCI mapping JSON to {cwe: [cci]} - primary first.</summary>
    public static CweCciFile DistillMapping(string sourcePath)
    {
        // A missing property or a non-string value both read as "".
        static string Str(JsonElement parent, string prop)
            => parent.TryGetProperty(prop, out JsonElement v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() ?? ""
                : "";

        // Reads a mapping entry of the form {cci, ...}.
        static string Cci(JsonElement e)
        {
            // An entry counts only if it is an object with a non-empty "cci" string. Anything else
            // gives null so the caller skips it.
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("cci", out JsonElement c) && c.GetString() is { Length: > 0 } s)
                return s.Trim();
            return null;
        }

        using FileStream fs = File.OpenRead(sourcePath);
        using JsonDocument doc = JsonDocument.Parse(fs);
        JsonElement root = doc.RootElement;

        Dictionary<string, List<string>> map = new(StringComparer.OrdinalIgnoreCase);
        if (root.TryGetProperty("mappings", out JsonElement mappings) && mappings.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty p in mappings.EnumerateObject())
            {
                // Keys such as "CWE-79" or "79" both become "79". A key that does not normalize to
                // digits is skipped.
                string cwe = Norm(p.Name);
                if (cwe.Length == 0) continue;

                // The primary CCI goes in first, then secondaries not already present, compared
                // case-insensitively. For example, primary CCI-000001 with secondaries
                // [CCI-000001, CCI-000002] gives [CCI-000001, CCI-000002].
                List<string> ccis = new List<string>();
                if (p.Value.TryGetProperty("primary", out JsonElement primary))
                {
                    string c = Cci(primary);
                    if (c != null) ccis.Add(c);
                }
                if (p.Value.TryGetProperty("secondary", out JsonElement secondary) && secondary.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement e in secondary.EnumerateArray())
                    {
                        string c = Cci(e);
                        if (c != null && !ccis.Contains(c, StringComparer.OrdinalIgnoreCase)) ccis.Add(c);
                    }
                }
                // A CWE with no usable CCI is left out of the map entirely.
                if (ccis.Count > 0) map[cwe] = ccis;
            }
        }

        // A default JsonElement has ValueKind Undefined, so a missing "metadata" makes Version and
        // Date "" below.
        JsonElement m = root.TryGetProperty("metadata", out JsonElement md) ? md : default;
        return new CweCciFile
        {
            Meta = new ReferenceMeta
            {
                Source = "CWE to CCI",
                Version = m.ValueKind == JsonValueKind.Object
                    ? $"CWE {Str(m, "cweVersion")}, CCI {Str(m, "cciVersion")}".Trim()
                    : "",
                Date = m.ValueKind == JsonValueKind.Object ? Str(m, "generated") : "",
                Count = map.Count
            },
            Items = map
        };
    }

    /// <summary>"CWE-80" and "80" both become "80"; anything else becomes "".</summary>
    private static string Norm(string cwe)
    {
        // The "CWE-" prefix is matched case-insensitively, so "cwe-80" gives "80", while "CWE-80a"
        // and "CWE-" give "".
        string n = (cwe ?? "").Trim();
        if (n.StartsWith("CWE-", StringComparison.OrdinalIgnoreCase)) n = n[4..];
        return n.All(char.IsDigit) ? n : "";
    }

    /// <summary>
    /// Returns null for an id that is not in the loaded list.
    /// </summary>
    public static CciEntry Get(string cci)
        => _ccis.TryGetValue(cci.Trim(), out CciEntry e) ? e : null;

    /// <summary>De-duplicated CCIs behind a finding's CWEs, in first-seen order.</summary>
    public static List<string> CcisFor(IEnumerable<string> cwes)
    {
        // The order is first-seen across the given CWEs, and the dedupe check is case-insensitive.
        // For example, CWE-79 gives [A, B] and CWE-80 gives [B, C], so the result is [A, B, C].
        List<string> ccis = new();
        if (!Enabled) return ccis;
        foreach (string cwe in cwes)
        {
            // Input goes through Norm, so "CWE-79" and "79" find the same entry, and unparseable
            // text finds nothing.
            if (_cweToCci.TryGetValue(Norm(cwe), out List<string> list))
                foreach (string c in list)
                    if (!ccis.Contains(c, StringComparer.OrdinalIgnoreCase)) ccis.Add(c);
        }
        return ccis;
    }

    /// <summary>Splits a comma-separated CWE cell ("CWE-79, CWE-80") into trimmed entries.</summary>
    public static IEnumerable<string> SplitCwes(string cweColumn)
        => (cweColumn ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The CCIs, and each CCI with its control and definition, multi-line.</summary>
    public static (string Ccis, string Definitions) Cells(IEnumerable<string> cwes)
    {
        List<string> ccis = CcisFor(cwes);
        if (ccis.Count == 0) return ("", "");

        System.Text.StringBuilder sb = new();
        foreach (string c in ccis)
        {
            // A blank line separates entries. For example, CCI-000001 with control AC-1 and
            // definition D renders as "CCI-000001 · AC-1" followed by a line holding D.
            if (sb.Length > 0) sb.AppendLine().AppendLine();
            CciEntry e = Get(c);
            // The control suffix is added only when the CCI is in the loaded list with a non-empty
            // control. An unknown CCI shows its id alone.
            sb.Append(c).Append(e?.Control is { Length: > 0 } ? " · " + e.Control : "");
            if (e?.Definition is { Length: > 0 }) sb.AppendLine().Append(e.Definition);
        }
        return (string.Join(", ", ccis), sb.ToString());
    }
}

/// <summary>One distilled CCI: its definition and the SP 800-53 Rev 5 control it lands on.</summary>
public class CciEntry
{
    public string Definition { get; set; } = "";
    public string Control { get; set; } = "";
}

/// <summary>The CCI List, distilled. Items: "CCI-000001" to its entry.</summary>
public class CciListFile
{
    public ReferenceMeta Meta { get; set; }
    /// <summary>
    /// This can be null when the JSON lacks "Items". LoadAsync substitutes an empty dictionary in
    /// that case.
    /// </summary>
    public Dictionary<string, CciEntry> Items { get; set; }
}

/// <summary>CWE to CCI mappings, distilled to {cwe number: [cci, ...]} - primary mappings first.</summary>
public class CweCciFile
{
    public ReferenceMeta Meta { get; set; }
    /// <summary>
    /// Each list holds the primary CCI first, has no duplicates, and is never empty after
    /// DistillMapping.
    /// </summary>
    public Dictionary<string, List<string>> Items { get; set; }
}
