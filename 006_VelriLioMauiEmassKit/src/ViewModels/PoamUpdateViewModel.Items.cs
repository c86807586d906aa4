using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamUpdateViewModel : ObservableObject
{
    /// <summary>The dropdown values allowed for each fixed POAM column, for the editors.</summary>
    public static string[] IdentificationSources { get; } = [.. PoamUpdateDefaults.IdentificationSources];
    public static string[] RiskValues { get; } = [.. PoamUpdateDefaults.RiskValues];
    public static string[] MilestoneStatuses { get; } = [.. PoamUpdateMilestone.StatusOptions];
    public static string[] PoamStatuses { get; } = [.. PoamUpdateItem.PoamStatusOptions];
    /// <summary>
    /// Fixed labels offered for where an item's identified date comes from.
    /// </summary>
    public static string[] DateIdentifiedSources { get; } = ["Blank", "First Identified", "Scan Date"];

    /// <summary>The fields a pick can choose between: how to read the imported value and how to set the update's value.</summary>
    private static readonly Dictionary<string, (Func<PoamItem, string> Read, Action<PoamUpdateItem, string> Write)> ItemPickFields =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Controls / APs"] = (i => PoamControlFormat.KeepOnly(i.ControlsAps), (u, v) => u.ControlsAps = v),
            ["Identification Source Details"] = (i => i.IdentificationSourceDetails, (u, v) => u.IdentificationSourceDetails = v),
            ["Office/Org"] = (i => i.OfficeOrg, (u, v) => u.OfficeOrg = v),
            ["Resources"] = (i => i.ResourcesRequired, (u, v) => u.ResourcesRequired = v),
            ["Comments"] = (i => i.EmassComments, (u, v) => u.Comments = v),
            ["Predisposing Conditions"] = (i => i.PredisposingConditions, (u, v) => u.PredisposingConditions = v),
            ["Threat Description"] = (i => i.ThreatDescription, (u, v) => u.ThreatDescription = v),
            ["Impact Description"] = (i => i.ImpactDescription, (u, v) => u.ImpactDescription = v),
            ["Mitigations"] = (i => i.Mitigations, (u, v) => u.Mitigations = v),
            ["Recommendations"] = (i => i.Recommendations, (u, v) => u.Recommendations = v),
            ["Devices Affected"] = (i => i.DevicesAffected, (u, v) => u.DevicesAffected = v),
        };

    /// <summary>
    /// Waits briefly, then rebuilds the project-check and correction lists on the main thread,
    /// unless the load was cancelled in the meantime.
    /// </summary>
    private async Task LoadWhenReadyAsync(CancellationToken cancellation)
    {
        // A cancelled token ends the delay by throwing, so a superseded load returns here without
        // touching the lists.
        try { await Task.Delay(250, cancellation); }
        catch (OperationCanceledException) { return; }

        // The token is checked again on the main thread, since it may be cancelled between the
        // delay and this dispatch.
        MainThread.BeginInvokeOnMainThread(() => LoadCollectionsWhenReady(cancellation));
    }

    private async void LoadCollectionsWhenReady(CancellationToken cancellation)
    {
        if (cancellation.IsCancellationRequested) return;

        // Each refresh is attempted on its own, so a failing project check still lets the
        // corrections list rebuild.
        try { await RefreshProjectCheckAsync(); }
        catch { }

        try { await RefreshCorrectionsAsync(); }
        catch { }
    }

    /// <summary>
    /// Debounces saves, so a burst of edits writes the file once.
    /// </summary>
    private void ScheduleSave()
    {
        // Each call takes a new generation; a pending save that finds a newer one skips, so only
        // the last edit in a 400 ms burst writes.
        var generation = ++_saveGeneration;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(400);
                if (generation != _saveGeneration) return;
                // The save runs on the main thread even though the wait happened on a pool thread.
                await MainThread.InvokeOnMainThreadAsync(() => _update.SaveAsync());
            }
            catch (Exception)
            {
                // Debounced save is best-effort; the next edit retries.
            }
        });
    }
}
