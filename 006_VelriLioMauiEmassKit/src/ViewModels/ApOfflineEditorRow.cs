/*
 * Wraps an offline AP entry as an editable, bindable row with read-only control details from a
 * test result; ToEntry turns the edits back into a new entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class ApOfflineEditorRow : ObservableObject
{
    public ApOfflineEditorRow(ApOfflineEntry entry, TestResultItem item)
    {
        Ap = entry.Ap;
        // If item is null, the three control fields stay null.
        ControlAcronym = item?.ControlAcronym;
        ControlInformation = item?.ControlInformation;
        Inherited = item?.Inherited;
        // Assigning the backing fields directly raises no change notifications during
        // construction.
        _frequency = entry.Frequency;
        _status = entry.Status;
        _defaultResult = entry.DefaultResult;
        _comments = entry.Comments;
    }

    public string Ap { get; }
    public string? ControlAcronym { get; }
    public string? ControlInformation { get; }
    public string? Inherited { get; }

    [ObservableProperty]
    private string? _frequency;

    [ObservableProperty]
    private string? _status;

    [ObservableProperty]
    private string? _defaultResult;

    [ObservableProperty]
    private string? _comments;

    /// <summary>
    /// Only AP and the four editable values are copied back; the control fields are left out.
    /// </summary>
    public ApOfflineEntry ToEntry()=>new()
    {
        Ap = Ap,
        Frequency = Frequency,
        Status = Status,
        DefaultResult = DefaultResult,
        Comments = Comments
    };
}
