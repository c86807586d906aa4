namespace VelriLio.Maui.Baseline.Models;

/// <summary>
/// The per-host scan history.
/// </summary>
public sealed class ScanHistory
{
    /// <summary>
    /// Whether same-host matching falls back to IP when neither MAC nor hostname
    /// matches.
    /// </summary>
    public bool MatchOnIp { get; set; }
    /// <summary>
    /// Scan, host and plugin models are plain settable classes with default values, so deserialised
    /// records missing a field come up empty rather than null.
    /// </summary>
    public List<RecordedScan> Scans { get; set; } = [];

    /// <summary>
    /// Scan ids that once existed and were deliberately removed.
    /// </summary>
    public List<string> RemovedScanIds { get; set; } = [];

    /// <summary>
    /// Plugin metadata.
    /// </summary>
    public Dictionary<string, RecordedPlugin> Plugins { get; set; } = new();
}

public sealed class RecordedScan
{
    public string Id { get; set; } = "";

    /// <summary>Original file name.</summary>
    public string FileName { get; set; } = "";

    public string ReportName { get; set; } = "";

    /// <summary>When it was scanned.</summary>
    public DateTimeOffset RecordedAt { get; set; }

    public List<RecordedHost> Hosts { get; set; } = [];
}

/// <summary>
/// One host as the scan recorded it.
/// </summary>
public sealed class RecordedHost
{
    public string Ip { get; set; } = "";
    /// <summary>
    /// Compared against observed identifiers after trimming and ignoring case when matching hosts.
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// When this host was examined by the scan. Absent on older records.
    /// </summary>
    public DateTimeOffset? ScanTime { get; set; }

    /// <summary>GOOD vs DIRTY.</summary>
    public bool Good { get; set; }

    /// <summary>
    /// Whether credentials were confirmed at scan time.
    /// </summary>
    public bool Credentialed { get; set; }

    public string Status { get; set; } = "";

    /// <summary>Whichever identifiers the scan carried for this host.</summary>
    public List<string> Identifiers { get; set; } = [];

    /// <summary>
    /// Serialised plugin keys.
    /// </summary>
    public string Plugins { get; set; } = "";
}

public sealed class RecordedPlugin
{
    public string Name { get; set; } = "";

    public string Severity { get; set; } = "";
}

public sealed class SoftwareListEntry
{
    public string Software { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Version { get; set; } = "";
    public string SoftwareType { get; set; } = "";
    public string SoftwareVendor { get; set; } = "";
    public bool OnSoftwareList { get; set; }
    public string ApprovalStatus { get; set; } = "";
    public string Location { get; set; } = "";
    public string Purpose { get; set; } = "";
    public bool IdentifiedByScan { get; set; }
    public DateTime? DateAdded { get; set; }
    public DateTime? DateRemoved { get; set; }
    public DateTime? EndOfLifeDate { get; set; }
    public bool Critical { get; set; }

    /// <summary>
    /// The copy is shallow. That is enough here because every member is a value type or an
    /// immutable string.
    /// </summary>
    public SoftwareListEntry Clone() => (SoftwareListEntry)MemberwiseClone();
}

public sealed class PortsListEntry
{
    public string Application { get; set; } = "";
    public string Protocol { get; set; } = "";
    public string Service { get; set; } = "";
    public string Ports { get; set; } = "";
    public string Comments { get; set; } = "";
    public bool IdentifiedByScan { get; set; }
    public DateTime? DateAdded { get; set; }
    public DateTime? DateRemoved { get; set; }

    /// <summary>
    /// The same shallow copy holds for the ports list. Adding a mutable reference member would make
    /// clones share it.
    /// </summary>
    public PortsListEntry Clone() => (PortsListEntry)MemberwiseClone();
}
