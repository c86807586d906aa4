using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// A single editable priority row. Priority is identity (immutable); its text and
/// flags are edited and flow back into the settings object.
/// </summary>
public partial class PriorityRow : ObservableObject
{
    public string Priority { get; }

    [ObservableProperty] private string _prependText;
    [ObservableProperty] private string _appendText;
    [ObservableProperty] private bool _addLineBreak;
    [ObservableProperty] private bool _excludeWhenSecondary;

    /// <summary>
    /// Copies the item's values into the backing fields directly, so building a row raises no
    /// property-changed notifications.
    /// </summary>
    public PriorityRow(PriorityItem item)
    {
        Priority = item.Priority;
        _prependText = item.PrependText;
        _appendText = item.AppendText;
        _addLineBreak = item.AddLineBreak;
        _excludeWhenSecondary = item.ExcludeWhenSecondary;
    }

    /// <summary>
    /// Builds a new item from the current edits and leaves the source item untouched; Priority
    /// carries over unchanged.
    /// </summary>
    public PriorityItem ToItem() => new()
    {
        Priority = Priority,
        PrependText = PrependText,
        AppendText = AppendText,
        AddLineBreak = AddLineBreak,
        ExcludeWhenSecondary = ExcludeWhenSecondary,
    };
}
