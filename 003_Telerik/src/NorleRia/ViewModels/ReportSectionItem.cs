/*
 * Wraps one report section for the builder's picker, exposing its fields for binding and adding
 * selection, count text and note state that the view can change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.ReportKit;
using VelriLio.ReportKit.Sections;

namespace NorleRia.ViewModels;

/// <summary>
/// One section entry in the builder's picker.
/// </summary>
public sealed partial class ReportSectionItem : ObservableObject
{
    public ReportSectionItem(IReportSection section)
    {
        Section = section;
    }

    public IReportSection Section { get; }

    public string Key => Section.Key;
    public string Title => Section.Title;
    public string Category => Section.Category;
    public string Description => Section.Description ?? "";   // render-safe

    [ObservableProperty]
    private bool _isSelected;

    // render-safe: template Labels never see null.
    [ObservableProperty]
    private string _countText = "";

    [ObservableProperty]
    private string _note = "";

    public bool HasNote => !string.IsNullOrWhiteSpace(Note);

    /// <summary>
    /// HasNote is computed from Note, so it raises its own change notification whenever Note
    /// changes, keeping bindings on HasNote current.
    /// </summary>
    partial void OnNoteChanged(string value)
        => OnPropertyChanged(nameof(HasNote));
}
