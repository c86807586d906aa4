#nullable disable
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>How a form row collects its new value.</summary>
public enum UpdateFieldKind
{
    /// <summary>Free-text entry.</summary>
    Text,
    /// <summary>Constrained picker from a fixed option list.</summary>
    Picker,
    /// <summary>True / False.</summary>
    Bool,
    /// <summary>Editable entry with dropdown suggestions.</summary>
    Combo,
}

/// <summary>
/// One field row in the inventory Update form. Each row carries its own
/// Apply checkbox — check the rows you want changed, then Apply commits
/// only those. Value edits also auto-check the row once armed, since
/// typing a value is intent to change it.
/// </summary>
public sealed partial class UpdateFieldViewModel : ObservableObject
{
    public UpdateFieldViewModel(
        BaselineField field,
        string label,
        UpdateFieldKind kind,
        IReadOnlyList<string> options = null)
    {
        Field = field;
        Label = label;
        Kind = kind;
        // A null options list becomes empty, so bindings never get null.
        Options = options ?? Array.Empty<string>();
    }

    /// <summary>The field this row edits.</summary>
    public BaselineField Field { get; }

    /// <summary>Suppress the auto-Apply-on-edit while the form is
    /// pre-populating, so opening the form doesn't check every field by
    /// rehydrating its current value.</summary>
    private bool _armed;

    /// <summary>Human-readable row label.</summary>
    public string Label { get; }

    /// <summary>Editor widget shown for this row.</summary>
    public UpdateFieldKind Kind { get; }

    /// <summary>Choices for a <see cref="UpdateFieldKind.Picker"/> row.</summary>
    public IReadOnlyList<string> Options { get; }

    /// <summary>The Picker's list, none on other rows: its hidden Picker would write null over a value not in it.</summary>
    public IReadOnlyList<string> PickerOptions => IsPicker ? Options : null;

    public bool IsText => Kind == UpdateFieldKind.Text;
    public bool IsPicker => Kind == UpdateFieldKind.Picker;
    public bool IsBool => Kind == UpdateFieldKind.Bool;
    public bool IsCombo => Kind == UpdateFieldKind.Combo;

    /// <summary>Called after pre-population to switch on the
    /// auto-Apply-on-edit hook.</summary>
    public void Arm() => _armed = true;

    /// <summary>Per-field "include this change" checkbox.</summary>
    [ObservableProperty] private bool apply;

    /// <summary>Visibility toggle for this row. Defaults to true (visible)
    /// and is kept when Apply is toggled off and back on.</summary>
    [ObservableProperty] private bool isVisible = true;

    /// <summary>Entry value for <see cref="UpdateFieldKind.Text"/> rows.</summary>
    [ObservableProperty] private string textValue = "";

    /// <summary>Toggle value for <see cref="UpdateFieldKind.Bool"/> rows.</summary>
    [ObservableProperty] private bool boolValue;

    /// <summary>Editing the value means you want to apply the change —
    /// auto-check so the user needn't tick both. Skipped while the form is
    /// pre-populating (see <see cref="_armed"/>). A Picker writes null when the value is not
    /// among its items, which is no edit.</summary>
    partial void OnTextValueChanged(string value) { if (_armed && value is not null) Apply = true; }
    /// <summary>
    /// The value hooks only set Apply to true and never clear it, so reverting an edit leaves the
    /// row checked.
    /// </summary>
    partial void OnBoolValueChanged(bool value) { if (_armed) Apply = true; }
}
