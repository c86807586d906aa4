using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.DataGridKit;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// Single field row for the POA&amp;M bulk editor. Each field has an Apply toggle.
/// </summary>
public sealed partial class PoamBulkField : ObservableObject
{
    public PoamBulkField(string key, string label, PoamBulkFieldKind kind, IReadOnlyList<string>? options = null)
    {
        Key = key;
        Label = label;
        Kind = kind;
        // Options is never null; fields without choices get an empty list.
        Options = options ?? Array.Empty<string>();
    }

    public string Key { get; }
    public string Label { get; }
    public PoamBulkFieldKind Kind { get; }
    public IReadOnlyList<string> Options { get; }

    public bool IsText => Kind == PoamBulkFieldKind.Text;
    public bool IsMultiline => Kind == PoamBulkFieldKind.Multiline;
    public bool IsCombo => Kind == PoamBulkFieldKind.Combo;

    private string _textValue = "";
    public string TextValue
    {
        get => _textValue;
        set
        {
            // A null from the binding is stored as empty text, so the length check never sees
            // null.
            value ??= "";
            // Apply changes only when the text actually changes; clearing it never turns Apply
            // back off.
            if (SetProperty(ref _textValue, value))
            {
                // Auto-check Apply when the value changes to non-empty input.
                if (value.Length > 0)
                    Apply = true;
            }
        }
    }

    [ObservableProperty] private bool _apply;
}

/// <summary>The editor a bulk field row shows.</summary>
public enum PoamBulkFieldKind
{
    Text,
    Multiline,
    Combo,
}
