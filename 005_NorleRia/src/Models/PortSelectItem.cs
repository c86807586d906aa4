using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.Models;

/// <summary>
/// A row in the unified "choose ports" list — one uncommon port × protocol. Carries the source
/// <see cref="PortsListEntry"/> so routing can write back, and its identity fields. Every
/// row is selected by default.
/// </summary>
public partial class PortSelectItem : ObservableObject, ISelectItem
{
    public string Application { get; init; }
    public string Protocol { get; init; }
    public string Service { get; init; }
    public string Ports { get; init; }
    public string ScanCheck { get; init; } = string.Empty;
    public bool Removable { get; init; } = true;

    /// <summary>
    /// Starts true so every uncommon port is acted on unless the user clears it.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = true;

    /// <summary>The source entry — routing writes back through it.</summary>
    public PortsListEntry Entry { get; init; }

    /// <summary>
    /// Shows "443/tcp" when a protocol is set, otherwise the bare ports text, and never returns
    /// null even when Ports is null.
    /// </summary>
    public string Primary =>
        !string.IsNullOrWhiteSpace(Protocol) ? $"{Ports}/{Protocol}" : Ports ?? string.Empty;

    /// <summary>
    /// Joins service and application as "Service · Application", dropping whichever is blank, then
    /// appends " — ScanCheck" only when both parts are non-empty.
    /// </summary>
    public string Secondary
    {
        get
        {
            var svc = !string.IsNullOrWhiteSpace(Application)
                ? (string.IsNullOrWhiteSpace(Service) ? Application : $"{Service} · {Application}")
                : (Service ?? string.Empty);
            // ScanCheck defaults to empty so Length is safe; assigning null through init would
            // throw here.
            return ScanCheck.Length == 0 ? svc : svc.Length == 0 ? ScanCheck : $"{svc} — {ScanCheck}";
        }
    }
}
