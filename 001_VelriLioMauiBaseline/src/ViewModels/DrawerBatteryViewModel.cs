using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Editable identity/identification fields for a battery-selector drawer: the
/// Web/DB, Site, and Instance edits, scoped to a single battery. Not a diff binding:
/// every edit commits directly to the underlying <see cref="StigEntry"/> (write-through):
///
/// - Flipping <see cref="WebOrDb"/> alone is always permitted (retags the battery).
/// - Typing a non-blank Site/Instance against a non-WEB/DB battery auto-flips WebOrDb
///   first and succeeds; a Site/Instance edit that would collide with another battery
///   at that identity reverts and raises a "Cannot Create Duplicate Entry" alert
///   instead.
///
/// Every accepted edit calls <c>onEdited</c> so the host page can react to the change.
/// </summary>
public sealed partial class DrawerBatteryViewModel : ObservableObject
{
    private readonly BaselineHost _host;
    private readonly StigEntry _stig;
    private readonly Func<string, string, Task> _showAlert;
    private readonly Action _onEdited;
    private bool _suppress;

    public DrawerBatteryViewModel(
        BaselineHost host,
        StigEntry stig,
        Func<string, string, Task> showAlert,
        Action onEdited)
    {
        _host = host;
        _stig = stig;
        _showAlert = showAlert;
        _onEdited = onEdited;

        // Suppressed so seeding from the entry does not write back, run the duplicate check or
        // call onEdited.
        _suppress = true;
        WebOrDb = stig.WebOrDb;
        Site = stig.Site;
        Instance = stig.Instance;
        _suppress = false;
    }

    /// <summary>The underlying entry the drawer is scoped to. Identity only — other fields live on the StigEntry itself.</summary>
    public StigEntry Stig => _stig;

    public string StigId => _stig.Id;
    public string Title => _stig.Title;
    public string Version => _stig.Version;
    public string Release => _stig.Release;
    public bool ShowChecklistFields => _stig.Id != "Assured Compliance Assessment Solution (ACAS)";

    [ObservableProperty]
    private bool webOrDb;
    partial void OnWebOrDbChanged(bool value)
    {
        if (_suppress)
        {
            return;
        }

        _stig.WebOrDb = value;
        _onEdited();
    }

    [ObservableProperty]
    private string site;
    partial void OnSiteChanged(string value) => ApplyIdentity(() => Site = _stig.Site);

    [ObservableProperty]
    private string instance;
    partial void OnInstanceChanged(string value) => ApplyIdentity(() => Instance = _stig.Instance);

    private void ApplyIdentity(Action reverting)
    {
        if (_suppress)
        {
            return;
        }

        // Checked before the entry is updated, using the new Site/Instance. The entry itself is
        // excluded by reference, so keeping its own identity is not a duplicate.
        if (_host.Stigs.Any(s => !ReferenceEquals(s, _stig) && s.MatchesIdentity(_stig.Id, Site, Instance)))
        {
            // The entry still holds the last accepted value, and the revert sets the property from
            // it. Suppression keeps that assignment from re-entering this check.
            _suppress = true;
            reverting();
            _suppress = false;
            _showAlert(
                "Cannot Create Duplicate Entry",
                "Editing Site/Instance would create a duplicate of an existing battery on this host.");
            return;
        }

        _stig.Site = Site;
        _stig.Instance = Instance;
        if (!_stig.WebOrDb && (!string.IsNullOrWhiteSpace(Site) || !string.IsNullOrWhiteSpace(Instance)))
        {
            // Typing a non-blank identity field against an unsubtyped battery
            // automatically retags it as a WEB/DB battery, with no separate consent step.
            _stig.WebOrDb = true;
            // The entry is already set and onEdited runs once below. Without suppression,
            // OnWebOrDbChanged would call it a second time.
            _suppress = true;
            WebOrDb = true;
            _suppress = false;
        }

        _onEdited();
    }
}
