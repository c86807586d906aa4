using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using VelriLio.Maui.EmassKit.Converters;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>How a drawer field's value is rendered.</summary>
public enum DrawerChipKind
{
    /// <summary>Plain text value.</summary>
    None,
    /// <summary>Colored assessment-status chip (Not Reviewed / Not Applicable / Completed).</summary>
    Status,
    /// <summary>Colored pass/fail chip (CAT / Severity value).</summary>
    Level,
}

/// <summary>
/// One field in a detail drawer, toggleable between pinned and available.
/// </summary>
public partial class DrawerField : ObservableObject
{
    private readonly System.Action<DrawerField> _visibilityChanged;

    public DrawerField(string name, string value, bool isVisible,
        System.Action<DrawerField> visibilityChanged = null,
        DrawerChipKind chipKind = DrawerChipKind.None)
    {
        Name = name;
        // A null value becomes empty so IsWide, HasChip and the copied text can rely on a non-null
        // string.
        Value = value ?? string.Empty;
        // Setting the backing field skips OnIsVisibleChanged, so building the field does not write
        // its stored visibility back to settings.
        _isVisible = isVisible;
        _visibilityChanged = visibilityChanged;
        ChipKind = chipKind;
    }

    public string Name { get; }
    public string Value { get; }
    public DrawerChipKind ChipKind { get; }

    /// <summary>True when this cell renders as a colored chip.</summary>
    public bool HasChip => ChipKind switch
    {
        DrawerChipKind.Status => KitChip.StatusBase(Value) is not null,
        DrawerChipKind.Level => KitChip.LevelBase(Value) is not null,
        _ => false,
    };

    public bool NoChip => !HasChip;

    /// <summary>True for fields too long (or multiline) to share a 2-column row.</summary>
    public bool IsWide => Value.Length > 60 || Value.Contains('\n');

    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private bool _isFocused;

    /// <summary>
    /// Each pin or hide toggle is written straight through the callback; with no callback the
    /// change stays in memory only.
    /// </summary>
    partial void OnIsVisibleChanged(bool value) => _visibilityChanged?.Invoke(this);
}

/// <summary>
/// Backs the collapsible field list at the top of each detail view, so users can
/// move the fields they care about to the top instead of scrolling past them.
/// </summary>
public partial class DrawerFieldsViewModel : ObservableObject
{
    private readonly IEmassKitSettings _settings;

    /// <summary>Button shown at the end of the field list.</summary>
    [ObservableProperty] private string _headerActionText = string.Empty;
    [ObservableProperty] private bool _headerActionVisible;
    [ObservableProperty] private object _headerActionParameter;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotChoosing))]
    private bool _isChoosing;

    public DrawerFieldsViewModel(IEmassKitSettings settings, string tabKey)
    {
        _settings = settings;
        TabKey = tabKey;
    }

    public string TabKey { get; }

    /// <summary>All fields for the view; visibility is driven by the chooser + settings.</summary>
    public ObservableCollection<DrawerField> Fields { get; } = [];

    /// <summary>Command attached to — and executed by — the in-list header action.</summary>
    public ICommand HeaderActionCommand { get; set; }

    [RelayCommand]
    private void ToggleChooser() => IsChoosing = !IsChoosing;

    /// <summary>True while not in chooser mode.</summary>
    public bool IsNotChoosing => !IsChoosing;

    [RelayCommand]
    private async Task CopyAsync()
    {
        var sb = new StringBuilder();
        // Only pinned fields are copied, one "Name: Value" line each in list order; with none
        // pinned the clipboard gets an empty string.
        foreach (var field in Fields.Where(f => f.IsVisible))
            sb.AppendLine($"{field.Name}: {field.Value}");

        await Clipboard.Default.SetTextAsync(sb.ToString());
    }

    /// <summary>
    /// Fields added through this overload all render as plain text.
    /// </summary>
    public void SetFields(IEnumerable<(string Name, string Value)> fields) =>
        SetFields(fields.Select(f => (f.Name, f.Value, DrawerChipKind.None)));

    /// <summary>Builds the field list, applying persisted pinned/available state and a render style.</summary>
    public void SetFields(IEnumerable<(string Name, string Value, DrawerChipKind Chip)> fields)
    {
        // The list is rebuilt from scratch, so focus highlights and earlier field objects are
        // dropped.
        Fields.Clear();

        foreach (var (name, value, chip) in fields)
        {
            // Visibility is read per tab key and field name, so the same field name can be pinned
            // in one tab and hidden in another.
            Fields.Add(new DrawerField(
                name,
                value,
                _settings.GetDrawerFieldVisible(TabKey, name),
                f => _settings.SetDrawerFieldVisible(TabKey, f.Name, f.IsVisible),
                chip));
        }
    }

    /// <summary>Raised when the named field should be focused (and its drawer opened).</summary>
    public event System.EventHandler FocusRequested;

    /// <summary>
    /// Focuses a field by name. Returns true only when the field exists and is
    /// currently visible.
    /// </summary>
    public bool FocusField(string fieldName)
    {
        DrawerField match = null;

        foreach (var field in Fields)
        {
            // Names match ignoring case; a null or empty name matches nothing, so every highlight
            // is cleared and false is returned.
            var isMatch = !string.IsNullOrEmpty(fieldName) && string.Equals(field.Name, fieldName, System.StringComparison.OrdinalIgnoreCase);
            // Every field is visited, so the previous highlight is cleared as well as the new one
            // set, and a hidden match is never highlighted.
            field.IsFocused = isMatch && field.IsVisible;

            // With duplicate names the last match wins.
            if (isMatch)
                match = field;
        }

        if (match is null || !match.IsVisible)
            return false;

        // Raised only when a visible field matched.
        FocusRequested?.Invoke(this, System.EventArgs.Empty);
        return true;
    }

    /// <summary>Clears any active focus highlight (call when the drawer closes).</summary>
    public void ClearFocus()
    {
        foreach (var field in Fields)
            field.IsFocused = false;
    }
}
