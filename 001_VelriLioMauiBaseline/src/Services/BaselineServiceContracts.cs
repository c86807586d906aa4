using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>Loads, saves, creates and converts baseline files.</summary>
public interface IBaselineFileService
{
    Task<BaselineLoadResult> LoadAsync(string filePath, CancellationToken cancellationToken = default);
    Task SaveAsync(BaselineDocument document, string filePath, CancellationToken cancellationToken = default);
    Task<BaselineDocument> CreateNewAsync(string filePath, CancellationToken cancellationToken = default);
    /// <summary>Rewrites a legacy testplan as JSON in place; returns the backup's path.</summary>
    Task<string> ConvertLegacyInPlaceAsync(string filePath, CancellationToken cancellationToken = default);
}

/// <summary>Alerts, prompts and the file dialogs the editor uses.</summary>
public interface IBaselineDialogService
{
    Task ShowAlertAsync(string title, string message);
    Task<bool> ConfirmAsync(string title, string message, string accept = "Yes", string cancel = "No");
    Task<string?> PromptAsync(string title, string message, string initialValue = "");
    Task<string?> PickBaselineFileAsync();
    Task<string?> PickExcelFileAsync();
    Task<string?> PickTabularFileAsync();
    Task<string?> PickOscalFileAsync();
    /// <summary>Saves <paramref name="content"/> where the user picks; null when cancelled.</summary>
    Task<string?> SaveFileAsync(string suggestedFileName, Stream content, CancellationToken cancellationToken = default);
}

/// <summary>The hosts the host application's loaded ACAS / Nessus scans report.</summary>
public interface IAcasDataProvider
{
    Task<IReadOnlyList<AcasScannedHost>> GetScannedHostsAsync(CancellationToken cancellationToken = default);
}

/// <summary>Software and ports the host application's loaded scans report.</summary>
public interface IInventoryScanProvider
{
    IReadOnlyList<ScannedSoftwareItem> GetScannedSoftware();
    IReadOnlyList<ScannedPortItem> GetScannedPorts();
    /// <summary>Raised when the scans behind the lists change.</summary>
    event EventHandler? Changed;
}

/// <summary>The STIG and SCAP benchmark libraries batteries are picked from.</summary>
public interface IStigLibraryProvider
{
    Task<IReadOnlyList<StigLibraryEntry>> GetStigLibraryAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<StigLibraryEntry>> GetScapLibraryAsync(CancellationToken cancellationToken = default);
}

/// <summary>What a baseline file on disk holds.</summary>
public enum BaselineFileFormat
{
    Json,
    LegacyXml,
    Unknown,
}

/// <summary>A reason to look twice before adding a scanned host; see <see cref="AcasAddScreening"/>.</summary>
public enum AddConcern
{
    FqdnHostname,
    UntrustworthyAddressing,
    PoorlyScanned,
}
