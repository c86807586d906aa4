using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One editable field in the Bulk Edit panel: its label, a Set? checkbox, and a
/// value editor whose shape depends on the field's kind (free text, a choice list
/// with an editable entry, a true/false toggle, or a date).
/// </summary>
public sealed partial class BulkFieldViewModel : ObservableObject
{
    /// <summary>
    /// The change handlers below only set this to true; nothing in this class clears it.
    /// </summary>
    [ObservableProperty] private bool _apply;
    [ObservableProperty] private string _textValue = "";
    [ObservableProperty] private bool _boolValue;
    /// <summary>
    /// The initializer writes the backing field directly, so this default never triggers the change
    /// callback.
    /// </summary>
    [ObservableProperty] private System.DateTime _dateValue = System.DateTime.Today;

    public BulkFieldViewModel(string key, string label, BulkFieldKind kind,
                              IReadOnlyList<string>? options = null)
    {
        Key = key;
        Label = label;
        Kind = kind;
        // A null list becomes an empty array, so Options is never null.
        Options = options ?? System.Array.Empty<string>();
    }

    /// <summary>Stable field id.</summary>
    public string Key { get; }

    public string Label { get; }
    public BulkFieldKind Kind { get; }

    /// <summary>Choice list for <see cref="BulkFieldKind.Combo"/> fields; empty otherwise.</summary>
    public IReadOnlyList<string> Options { get; }

    /// <summary>True for the free-text fields (drives the Text editor's visibility).</summary>
    public bool IsText => Kind == BulkFieldKind.Text;

    /// <summary>True for the combo fields (drives the ComboBox's visibility).</summary>
    public bool IsCombo => Kind == BulkFieldKind.Combo;

    /// <summary>True for the toggle fields (drives the CheckBox's visibility).</summary>
    public bool IsBool => Kind == BulkFieldKind.Bool;

    /// <summary>True for the date fields (drives the picker's visibility).</summary>
    public bool IsDate => Kind == BulkFieldKind.Date;

    /// <summary>
    /// Marks this field as user-intentioned: from now on editing the value ticks
    /// Set. Values assigned before arming leave Set untouched.
    /// </summary>
    public void Arm() => _armed = true;

    /// <summary>
    /// Starts false and nothing here clears it, so once armed a field stays armed.
    /// </summary>
    private bool _armed;

    // An edit to the value ticks Set once the field is armed. A Picker writes null when the value
    // is not among its items (the blank start, or a row that is not a combo), which is no edit.
    partial void OnTextValueChanged(string value) { if (_armed && value is not null) Apply = true; }
    /// <summary>
    /// The generated setters skip this callback when the new value equals the old one, so
    /// reassigning the current value never ticks Set.
    /// </summary>
    partial void OnBoolValueChanged(bool value) { if (_armed) Apply = true; }
    partial void OnDateValueChanged(System.DateTime value) { if (_armed) Apply = true; }
}
