/*
 * Wraps one loaded plan document with its source and save paths, and exposes observable
 * item-count, save-target and dirty flags plus derived display text for the UI.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.RemediationPlan.Models;

namespace VelriLio.Maui.RemediationPlan.ViewModels;

/// <summary>
/// One open plan file in the multi-tab UI.
/// </summary>
public sealed partial class PlanFileViewModel : ObservableObject
{
    /// <summary>
    /// The count is a cached copy that changes only through RefreshItemCount, and setting it also
    /// raises a change notification for ItemCountText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ItemCountText))]
    private int _itemCount;

    [ObservableProperty]
    private bool _isSaveTarget;

    [ObservableProperty]
    private bool _isDirty;

    public PlanFileViewModel(
        RemediationPlanDocument document,
        string filePath,
        string savePath,
        bool isLegacyXml)
    {
        Document = document;
        FilePath = filePath;
        SavePath = savePath;
        IsLegacyXml = isLegacyXml;
    }

    public RemediationPlanDocument Document { get; }
    public string FilePath { get; }
    public string SavePath { get; }
    public bool IsLegacyXml { get; }

    public string FileName => System.IO.Path.GetFileName(FilePath);

    /// <summary>
    /// Falls back to the file name when PlanName is null, empty or whitespace.
    /// </summary>
    public string DisplayName =>
        !string.IsNullOrWhiteSpace(Document.PlanName)
            ? Document.PlanName
            : FileName;

    /// <summary>
    /// Singular only for exactly one, so 0 gives "0 items".
    /// </summary>
    public string ItemCountText => ItemCount == 1 ? "1 item" : $"{ItemCount} items";

    /// <summary>
    /// Call after editing Document.Items, or the cached count goes stale.
    /// </summary>
    public void RefreshItemCount() => ItemCount = Document.Items.Count;
}
