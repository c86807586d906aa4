using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Backs one conflict row in the ACAS add screen: a scanned host whose name matches
/// an existing host. The user resolves it by checking "Add anyway".
/// </summary>
public sealed partial class AddConflictViewModel : ObservableObject
{
    public AddConflictViewModel(BaselineHost host)
    {
        Host = host;
    }

    public BaselineHost Host { get; }
    public string HostName => Host.Name;

    /// <summary>
    /// Starts false, so each name clash stays unresolved until the user checks it.
    /// </summary>
    [ObservableProperty] private bool addAnyway;
}
