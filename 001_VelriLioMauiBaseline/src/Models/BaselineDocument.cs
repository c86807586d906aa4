using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelriLio.Maui.Baseline.Models;

public sealed class BaselineDocument
{
    /// <summary>
    /// Current schema version written by this release.
    /// </summary>
    public const int CurrentSchemaVersion = 4;

    /// <summary>
    /// A file lacking this property deserializes as the current version, because the initializer
    /// stands.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public SystemInfo SystemInfo { get; set; } = new();
    public TestEventInfo TestEventInfo { get; set; } = new();

    public List<BaselineHost> Hosts { get; set; } = [];
    public List<ExceptionEntry> Exceptions { get; set; } = [];
    public List<SoftwareListEntry> SoftwareList { get; set; } = [];

    public List<PortsListEntry> PortsList { get; set; } = [];

    /// <summary>
    /// Unmatched JSON properties land here and are written back, so unknown sections survive a
    /// save.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? UnknownSections { get; set; }

    /// <summary>
    /// Historical record of imported scan results. Omitted from the
    /// serialized output when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ScanHistory? ScanHistory { get; set; }
}
