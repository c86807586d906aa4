using System.Data;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using NorleRia.DataStores;
using NorleRia.FileLoading.Interfaces;
using NorleRia.Helpers;
using static System.Data.EnumerableRowCollectionExtensions;

namespace NorleRia.FileLoading.Loaders;

/// <summary>
/// Forward-only read of a .nessus file. Walks <ReportHost> subtrees one at a
/// time with XmlReader and XNode.ReadFrom: at any moment the tree in memory is
/// a single host, so the file size is not bound by memory and there is no
/// XmlDocument-to-X-DOM copy. Each ReportItem is flattened into a PluginData
/// row, plus one summary row per file.
/// </summary>
internal sealed class NessusScanReader
{
    private readonly string _filePath;
    private readonly StringPool _pool;
    private readonly PluginRowContext _rows;
    private readonly ScanObservations.Collector _observations;

    private bool _rootSeen;
    private bool _reportSeen;
    private bool _anyHost;
    private bool _scanInfoItemSeen;
    private string? _reportName;
    private string? _portRange;
    private string? _scanInfoFirstItem;
    private string? _scanInfoFirstOutput;
    private string? _firstHostEnd;
    private string? _firstHostEndTimestamp;
    private bool _projecting;   // set while a host is being projected

    private readonly List<PluginData> _vulns = new();
    private readonly List<object[]> _hostCpeRows = new();
    private readonly List<object[]> _hostInfoRows = new();
    private readonly HostIdentityRules.Collector _identities = new();

    private NessusScanReader(string filePath, SeverityOptions severity, StringPool pool)
    {
        _filePath = filePath;
        _pool = pool;
        _rows = new PluginRowContext(filePath, severity, pool);
        _observations = new ScanObservations.Collector(pool);
    }

    /// <summary>Reads the file; null when it has no root element.
    /// </summary>
    public static ParsedNessusFile? Read(string filePath, SeverityOptions severity,
        BusinessRuleOptions businessRules, StringPool pool)
    {
        var reader = new NessusScanReader(filePath, severity, pool);
        reader.ReadFile();
        return reader._rootSeen ? reader.Build(businessRules) : null;
    }

    private static XmlReaderSettings Settings() => new()
    {
        IgnoreWhitespace = true,
        // DtdProcessing.Ignore drops <!ENTITY> declarations.
        DtdProcessing = DtdProcessing.Parse,

        // Caps entity expansion against a billion-laughs payload.
        MaxCharactersFromEntities = 10_000_000,

        // No external entities or DTDs are fetched.
        XmlResolver = null,
    };

    private void ReadFile()
    {
        try
        {
            using var xr = XmlReader.Create(_filePath, Settings());
            // Moves past the XML declaration and any DTD. If the file has no elements, the loop
            // sees EOF and _rootSeen stays false, so Read returns null.
            xr.Read();                              // to the root element
            while (!xr.EOF)
            {
                // Only elements in no namespace are matched.
                if (xr.NodeType == XmlNodeType.Element)
                {
                    // A root element in any namespace counts. Without one, Read returns null and
                    // ParseAsync reports the file as empty.
                    if (xr.Depth == 0) _rootSeen = true;
                    if (xr.NamespaceURI.Length == 0)
                    {
                        switch (xr.LocalName)
                        {
                            case "ReportHost":
                                // ReadFrom consumes the whole subtree and leaves the reader on the
                                // next node, so the loop continues without the trailing Read.
                                // Calling Read here would skip a sibling ReportHost.
                                AddHost((XElement)XNode.ReadFrom(xr));
                                continue;
                            // Preferences are read as subtrees too, so nested elements inside them
                            // are never visited by the switch.
                            case "preference":
                                AddPreference((XElement)XNode.ReadFrom(xr));
                                continue;
                            // Only the first Report directly under the root supplies the report
                            // name. The reader is not advanced past it, so its child ReportHost
                            // elements are still visited.
                            case "Report" when xr.Depth == 1 && !_reportSeen:
                                _reportSeen = true;
                                _reportName = xr.GetAttribute("name");
                                break;
                        }
                    }
                }
                xr.Read();
            }
        }
        catch (XmlException) when (!_projecting)
        {
            // Failures raised while a host is being projected propagate unchanged.
            throw new InvalidDataException("The XML file is malformed or contains invalid characters.");
        }
        catch (ArgumentNullException) when (!_projecting)
        {
            throw new ArgumentException("The XML file path was null.");
        }
        catch (SecurityException) when (!_projecting)
        {
            throw new UnauthorizedAccessException("You do not have permission to read the file.");
        }
        catch (FileNotFoundException) when (!_projecting)
        {
            throw new FileNotFoundException("The file path could not be found.");
        }
    }

    private void AddHost(XElement host)
    {
        // Stays true if projection throws, so the catch filters in ReadFile then let the original
        // exception through.
        _projecting = true;
        _anyHost = true;
        HostTags tags = new(host);
        // ??= keeps the first host that has the tag, so later hosts never override the scan date
        // inputs.
        _firstHostEnd ??= tags.Raw("HOST_END");
        _firstHostEndTimestamp ??= tags.Raw("HOST_END_TIMESTAMP");

        // Hosts are searched only until some 19506 item with output is found. _scanInfoFirstItem
        // keeps the first such item even if it had no output (null, later ""), while the feed date
        // waits for an output.
        if (_scanInfoFirstOutput == null)
        {
            // SCAN_INFO keeps the first 19506 item's output; the feed date
            // comes from the first 19506 item that has an output.
            foreach (XElement item in host.Elements("ReportItem"))
            {
                if ((string?)item.Attribute("pluginID") != "19506") continue;
                XElement? output = item.Element("plugin_output");
                if (!_scanInfoItemSeen)
                {
                    _scanInfoItemSeen = true;
                    _scanInfoFirstItem = output?.Value;
                }
                if (output != null)
                {
                    _scanInfoFirstOutput = output.Value;
                    break;
                }
            }
        }

        PluginData.AddRows(host, tags, _rows, _vulns);
        AddHostCpeRows(host, tags);
        AddHostInfoRows(host, tags);
        _identities.Add(host, tags);
        _observations.Add(host, tags);
        _projecting = false;
    }

    private void AddPreference(XElement preference)
    {
        // The first port_range preference wins.
        if (_portRange != null) return;

        foreach (XElement p in preference.DescendantsAndSelf("preference"))
        {
            // Matches a name child equal to "port_range" in this element or a nested preference. A
            // missing sibling value yields "", which still counts as found and blocks later
            // preferences.
            if (p.Elements("name").FirstOrDefault(n => n.Value == "port_range") is { } name)
            {
                _portRange = name.Parent?.Element("value")?.Value ?? "";
                break;
            }
        }
    }

    private ParsedNessusFile Build(BusinessRuleOptions businessRules)
    {
        string name = _reportName ?? "";
        string portRange = _portRange ?? "";
        // Rows share one interned ScanInfo string, so every row of a file references the same
        // instance.
        string scanInfo = _pool.Intern(_scanInfoFirstItem ?? "");

        // Report name, scan info and port range are only known after the whole file is read, so
        // they are stamped onto the rows here rather than per host.
        foreach (PluginData row in _vulns)
        {
            row.ReportName = name;
            row.ScanInfo = scanInfo;
            row.PortRange = portRange;
        }

        // A file with no ReportHost gets no summary row, and Write then adds nothing to
        // _dtFilesNessus.
        object[]? fileRow = _anyHost ? BuildFileRow(businessRules, portRange) : null;
        List<HostIdentity> hosts = _identities.Build(_filePath);

        return new ParsedNessusFile
        {
            FilePath = _filePath,
            FileRow = fileRow,
            Vulns = _vulns,
            HostCpeRows = _hostCpeRows,
            HostInfoRows = _hostInfoRows,
            Hosts = hosts,
            Observation = _observations.Build(_filePath, name, hosts),
        };
    }

    // One summary row for the file.
    private object[] BuildFileRow(BusinessRuleOptions businessRules, string portRange)
    {
        // Scan date from the first host's HOST_END / HOST_END_TIMESTAMP.
        DateTime scanDate = NessusScanTime.Read(
            name => name switch
            {
                "HOST_END" => _firstHostEnd,
                "HOST_END_TIMESTAMP" => _firstHostEndTimestamp,
                _ => null
            }, "HOST_END") ?? DateTime.MinValue;

        // File modification date from Plugin feed version — the first one only
        DateTime.TryParseExact(
            _scanInfoFirstOutput?.Split("Plugin feed version : ").Skip(1).FirstOrDefault()
            is { } feed ? feed[..Math.Min(8, feed.Length)] : null,
            "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fileModDate);

        (string compliance, string patchType) = ScanComplianceRules.Evaluate(
            businessRules, portRange, scanDate, fileModDate, DateTime.Now,
            wasSavedToDatabase: false, isAvraFormat: false, isNessusByTenable: false);

        return [_filePath, Path.GetFileName(_filePath), _reportName, scanDate, fileModDate,
            "Nessus", portRange, compliance, patchType];
    }

    // One Host_CPE row per cpe-* host tag, split at "->" into the base and
    // the enriched CPE.
    private void AddHostCpeRows(XElement host, HostTags tags)
    {
        // A host without tags contributes no CPE rows, even if the ReportHost has a name
        // attribute.
        if (tags.Count == 0) return;

        string ip = tags.Raw("host-ip") ?? host.Attribute("name")?.Value ?? "";
        string resolvedName = HostIdentityRules.ResolvedName(tags.Raw) ?? ip;
        string operatingSystem = tags.Raw("operating-system") ?? "";
        foreach (var entry in tags.All)
        {
            string key = entry.Item1 ?? "";
            string value = entry.Item2 ?? "";
            if (!key.StartsWith("cpe-", StringComparison.OrdinalIgnoreCase)) continue;
            string? v = value.Trim();
            if (string.IsNullOrEmpty(v)) continue;
            var arrowIdx = v.IndexOf("->", StringComparison.Ordinal);
            // A value such as "cpe:/a:x:y -> cpe:/a:x:y:1.2" yields base "cpe:/a:x:y" and enriched
            // "cpe:/a:x:y:1.2". Without "->", the whole value is the base and the enriched CPE is
            // empty.
            string baseCpe = arrowIdx >= 0 ? v[..arrowIdx].Trim() : v;
            string enrichedCpe = arrowIdx >= 0 ? v[(arrowIdx + 2)..].Trim() : string.Empty;
            _hostCpeRows.Add([_filePath, ip, resolvedName, "", operatingSystem,
                              _pool.Intern(baseCpe), _pool.Intern(enrichedCpe)]);
        }
    }

    // One Host_Properties row per host tag.
    private void AddHostInfoRows(XElement host, HostTags tags)
    {
        if (tags.Count == 0) return;

        // The first present tag wins, in this order, with the ReportHost name attribute as
        // fallback. A tag present with an empty value still wins.
        string hostName = tags.Raw("hostname") ?? tags.Raw("netbios") ?? tags.Raw("netbios-name")
            ?? tags.Raw("host-fqdn") ?? host.Attribute("name")?.Value ?? "";
        string ip = tags.Raw("host-ip") ?? host.Attribute("name")?.Value ?? "";
        foreach (var entry in tags.All)
        {
            string? field = entry.Item1;
            string? value = entry.Item2;
            _hostInfoRows.Add([hostName, _pool.Intern(field), _pool.Intern(value),
                               _filePath, ip]);
        }
    }
}

public sealed class ParsedNessusFile
{
    public string FilePath { get; init; } = string.Empty;
    public object[]? FileRow { get; init; }   // null when the file has no hosts
    public List<PluginData> Vulns { get; init; } = new();
    public List<object[]> HostCpeRows { get; init; } = new();
    public List<object[]> HostInfoRows { get; init; } = new();
    /// <summary>One per <c>ReportHost</c>.</summary>
    public List<HostIdentity> Hosts { get; init; } = new();
    /// <summary>The file's scan-run observations; committed by
    /// <see cref="NessusXmlLoader.Write(ParsedNessusFile,NessusDataStore)"/>.</summary>
    public ScanObservation? Observation { get; init; }
}

public class NessusXmlLoader : INessusFileLoader
{
    private readonly DataTableCoordinator _dataCoordinator;

    public NessusXmlLoader(DataTableCoordinator dataCoordinator)
    {
        _dataCoordinator = dataCoordinator;
    }

    public IEnumerable<string> GetAffectedTables()
    {
        yield return "_dtVulns";
        yield return "_dtFilesNessus";
    }

    public async Task<bool> CanLoadAsync(string filePath)
    {
        // Only the extension is checked. The content is not read until ParseAsync.
        return filePath.EndsWith(".nessus", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Convenience single-file load used outside the orchestrated startup/update
    /// path.  Parses on a worker thread then installs the result on the calling
    /// thread; the orchestrated path calls <see cref="ParseAsync"/> in parallel
    /// itself and slots <see cref="Write"/> into its ordered install phase.
    /// </summary>
    public async Task LoadAsync(string filePath, NessusDataStore store)
    {
        UserSettings settings = _dataCoordinator.Settings;
        NessusParseOutcome outcome = await ParseAsync(
            filePath, settings.Severity, settings.BusinessRules);
        // A failed or empty parse installs nothing, so existing rows for the path are left
        // untouched.
        if (outcome.File != null)
        {
            Write(outcome.File, store);
            store.SetContentHash(filePath, Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(filePath))));
            await _dataCoordinator.RaiseTableUpdatedAsync(nameof(NessusDataStore._dtVulns));
        }
    }

    /// <summary>
    /// Reads and flattens a .nessus file without touching shared tables or settings state.
    /// Runs on a worker thread, so several files can parse in parallel; install stays on
    /// the calling thread through <see cref="Write"/>. Severity and business rules are
    /// snapshotted by the caller and passed in.  No file open state is mutated.
    /// </summary>
    public async Task<NessusParseOutcome> ParseAsync(
        string filePath,
        SeverityOptions severity,
        BusinessRuleOptions businessRules,
        StringPool? pool = null)
    {
        try
        {
            // Without a caller's pool, each file gets its own.
            ParsedNessusFile? parsed = await Task.Run(() =>
                NessusScanReader.Read(filePath, severity, businessRules, pool ?? new StringPool()));

            // A null result means the file has no root element. It is reported as a failure, not
            // an exception.
            return parsed == null ? NessusParseOutcome.Failed(filePath, "The file is empty or has no root element.")
                : NessusParseOutcome.Parsed(parsed);
        }
        catch (OutOfMemoryException)
        {
            return NessusParseOutcome.NoMemory(filePath);
        }
        catch (Exception ex)
        {
            return NessusParseOutcome.Failed(filePath, ex.Message);
        }
    }

    /// <summary>
    /// Pure data-store write for a parsed file, without swap suppression or
    /// DataChanged notification — callers that replace data in place
    /// (load-time update replay) bracket this call themselves.
    /// </summary>
    public void Write(ParsedNessusFile parsed, NessusDataStore store)
    {
        // Replace any rows this file already has.
        RemoveRowsByFile(store._dtFilesNessus, [parsed.FilePath]);
        RemoveRowsByFile(store._dtVulns, [parsed.FilePath]);

        if (parsed.FileRow != null)
            store._dtFilesNessus.Rows.Add(parsed.FileRow);

        // Vulns are written only after the old rows for this path are marked deleted, so a reload
        // never leaves both versions visible.
        LoadDTVulns(parsed.Vulns, store._dtVulns, store.LoadOrder);

        store.SetHosts(parsed.FilePath, parsed.Hosts);
        store.SetObservation(parsed.FilePath, parsed.Observation);

        RemoveRowsByFile(store._dtHostCpe, [parsed.FilePath]);
        // BeginLoadData suspends notifications and constraint checks during the bulk add. The
        // finally block restores them even when an add throws.
        store._dtHostCpe.BeginLoadData();
        try
        {
            foreach (var row in parsed.HostCpeRows)
                store._dtHostCpe.Rows.Add(row);
        }
        finally
        {
            store._dtHostCpe.EndLoadData();
        }

        RemoveRowsByFile(store._dtHostInfo, [parsed.FilePath]);
        store._dtHostInfo.BeginLoadData();
        try
        {
            foreach (var row in parsed.HostInfoRows)
                store._dtHostInfo.Rows.Add(row);
        }
        finally
        {
            store._dtHostInfo.EndLoadData();
        }
    }

    /// <summary>
    /// Removes all rows for the given file paths from every affected table and cached observations.
    /// </summary>
    public Task UnloadAsync(IEnumerable<string> filePaths, NessusDataStore store)
    {
        RemoveFiles(filePaths, store);
        return _dataCoordinator.RaiseTableUpdatedAsync(nameof(NessusDataStore._dtVulns));
    }

    /// <summary>
    /// Synchronous inverse of <see cref="ParseAsync"/> + <see cref="Write"/>: removes every
    /// row this loader puts on a table plus the per-file cache entries.
    /// </summary>
    public void RemoveFiles(IEnumerable<string> filePaths, NessusDataStore store)
    {
        // Materialized once because the sequence is enumerated for every table row and again in
        // the loop below. A lazy caller sequence would otherwise be re-run each time.
        filePaths = filePaths.ToList();
        RemoveRowsByFile(store._dtFilesNessus, filePaths);
        RemoveRowsByFile(store._dtVulns, filePaths);
        RemoveRowsByFile(store._dtHostCpe, filePaths);
        RemoveRowsByFile(store._dtHostInfo, filePaths);
        foreach (var path in filePaths)
        {
            store.SetHosts(path, []);
            store.SetObservation(path, null);

            // A cleared content hash prevents cache reuse for this file.
            store.SetContentHash(path, null);
        }
    }

    /// <summary>
    /// Removes all rows whose Filename/Path column matches one of <paramref name="filePaths"/>.
    /// </summary>
    private static void RemoveRowsByFile(DataTable table, IEnumerable<string> filePaths)
    {
        // ToList finishes the query before deleting. Delete on an Added row removes it from the
        // collection, which would break live enumeration.
        foreach (var row in table.AsEnumerable().Where(r => filePaths.Contains(r.Field<string>("Filename/Path"))).ToList())
            row.Delete();
    }

    private static void LoadDTVulns(List<PluginData> pluginDataList, DataTable table, string[] loadOrder)
    {
        // Column ordinals are resolved once per call. A name in loadOrder that the table lacks
        // makes Columns[name] null and throws here, before any row is added.
        var slots = loadOrder.Select(name => table.Columns[name].Ordinal).ToArray();
        object[] cells = new object[table.Columns.Count];
        table.BeginLoadData();
        try
        {
            foreach (var pluginData in pluginDataList)
            {
                // Cells is reused for every row, and Rows.Add copies it, so it is cleared first.
                // Columns not named in loadOrder then get null instead of the previous row's
                // value.
                Array.Clear(cells);
                // Values in load order; the array shape decides the order, so it
                // cannot drift the way inline Rows.Add(...) does.
                object[] values =
                [
                    pluginData.HostIP, pluginData.Hostname, "",
                    pluginData.MacAddress, pluginData.DNSName, pluginData.NetBIOsName, pluginData.OS,
                    pluginData.PluginID, pluginData.Severity, pluginData.NessusSeverity, pluginData.STIGSeverity,
                    pluginData.CVSSBaseScore, pluginData.CVSS3BaseScore, pluginData.CVSSVector,
                    pluginData.PluginName, pluginData.Description, pluginData.PluginOutput,
                    pluginData.Synopsis, pluginData.Solution, pluginData.XRef,
                    pluginData.PublicationDate, Convert.ToInt32(pluginData.DaysPub),
                    pluginData.ModificationDate, Convert.ToInt32(pluginData.DaysMod),
                    pluginData.ScanDate ?? DateTime.MinValue, pluginData.PatchDate,
                    pluginData.ReportName,
                    int.TryParse(pluginData.Port, out int parsedPort) ? parsedPort : 0,
                    pluginData.Service, pluginData.Protocol,
                    pluginData.ExploitFramework, pluginData.ExploitAvailable, pluginData.ScanInfo,
                    pluginData.Credentialed, pluginData.PortRange,
                    pluginData.CVE, pluginData.CWE, pluginData.PluginIDNoURL, pluginData.ExploitNoURL,
                    pluginData.FilePath,

                    "No POA&M Loaded",
                    "No Remediation Plan Loaded", "No Remediation Plan Loaded", "No Remediation Plan Loaded",
                    "No Remediation Plan Loaded", "No Remediation Plan Loaded", "No Remediation Plan Loaded",      // POA&M + remediation plan columns

                    pluginData.CPE, pluginData.ExploitabilityEase, pluginData.UnsupportedByVendor,
                    pluginData.KevListed, pluginData.KevDueDate, pluginData.KevRansomware, pluginData.Cvss3TemporalScore,
                    pluginData.VulnPublicationDate, pluginData.SeeAlso,
                    pluginData.CweDetails,
                    pluginData.EpssScore, pluginData.EpssPercentile, pluginData.EpssDate,
                    pluginData.Cci, pluginData.CciDetails
                ];

                // Each value lands at the column named at the same position in loadOrder, so
                // values and loadOrder must stay the same length and in the same order. A shorter
                // loadOrder throws IndexOutOfRangeException, and a shift silently moves data into
                // the wrong columns.
                for (int i = 0; i < values.Length; i++)
                    cells[slots[i]] = values[i];

                table.Rows.Add(cells);
            }
        }
        finally
        {
            table.EndLoadData();
        }
    }
}
