using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.Baseline.ViewModels;

public enum UpdateFieldKind { Text, Picker, Combo, Bool }

// One row of the Update Selection panel's bulk-edit list. Apply becomes TRUE the moment the
// field's value diverges from its initial (default) value — so just typing/choosing something is
// enough to have that field included, and the checkbox still lets the user explicitly include/exclude
// it after the fact.
public partial class UpdateFieldViewModel : ObservableObject
{
    private string _initialText = string.Empty;
    private bool _initialBool;
    private bool _armed;

    public UpdateFieldViewModel(BaselineField field, string label, UpdateFieldKind kind, IReadOnlyList<string>? options = null)
    {
        Field = field;
        Label = label;
        Kind = kind;
        Options = options ?? Array.Empty<string>();
    }

    public BaselineField Field { get; }
    public string Label { get; }
    public UpdateFieldKind Kind { get; }
    // Populates Kind == Picker (a fixed set of choices) and Kind == Combo (an editable dropdown).
    public IReadOnlyList<string> Options { get; }
    public bool IsText => Kind == UpdateFieldKind.Text;
    public bool IsPicker => Kind == UpdateFieldKind.Picker;
    public bool IsCombo => Kind == UpdateFieldKind.Combo;
    public bool IsBool => Kind == UpdateFieldKind.Bool;

    [ObservableProperty] public partial bool Apply { get; set; }
    [ObservableProperty] public partial bool IsVisible { get; set; } = true;

    // Record the initial value and clear Apply.
    public void SeedInitial(string? text) { _initialText = text ?? string.Empty; TextValue = _initialText; Apply = false; }
    public void SeedInitial(bool value) { _initialBool = value; BoolValue = value; Apply = false; }

    // Start reacting to user input — called once the initial value is settled, so it never fires
    // mid-construction.
    public void Arm() => _armed = true;

    [ObservableProperty]
    private string _textValue = string.Empty;

    partial void OnTextValueChanged(string value)
    {
        // An empty field is untouched, not a real edit — default it to being treated as Apply=false
        // so leaving an unused field blank doesn't count as an intent to change anything.
        if (_armed && value.Length > 0 && value.Trim() != _initialText.Trim())
            Apply = true;
    }

    [ObservableProperty]
    private bool _boolValue;

    partial void OnBoolValueChanged(bool value)
    {
        // Any flip away from the initial bool sets Apply; flipping back leaves it set.
        if (_armed && value != _initialBool)
            Apply = true;
    }
}
