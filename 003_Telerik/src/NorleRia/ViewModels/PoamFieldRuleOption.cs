using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.ViewModels;

/// <summary>
/// One row of the field rules: a field name and its required toggle.
/// The toggle writes straight through the supplied callback, so the UI needs
/// no extra save step.
/// </summary>
/// <remarks>
/// <see cref="IsRequired"/> must stay an <c>[ObservableProperty]</c>: the source
/// generator emits the change hook (<c>OnIsRequiredChanged</c>) that persists the
/// toggle.
/// </remarks>
public sealed partial class PoamFieldRuleOption : ObservableObject
{
    private readonly Action<string, bool> _write;
    private readonly bool _loading;

    /// <param name="key">Field key this row controls.</param>
    /// <param name="displayName">Display name shown on the row.</param>
    /// <param name="required">Initial toggle state (current rule).</param>
    /// <param name="write">Persists a toggle change: <c>(key, required)</c>.</param>
    /// <param name="hint">Usage hint; empty for none.</param>
    public PoamFieldRuleOption(string key, string displayName, bool required,
                               Action<string, bool> write, string hint = "")
    {
        Key = key;
        DisplayName = displayName;
        Hint = hint;
        _write = write;

        // The field starts as true, so the changed hook fires here only when required is false.
        // The flag keeps that initial assignment from being saved as if the user had toggled it.
        _loading = true;          // don't persist while initializing
        IsRequired = required;
        _loading = false;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Hint { get; }
    /// <summary>
    /// An empty hint means no hint, which lets the row hide that text.
    /// </summary>
    public bool HasHint => Hint.Length > 0;

    [ObservableProperty]
    private bool _isRequired = true;

    partial void OnIsRequiredChanged(bool value)
    {
        // Any change made after construction is written through at once, each flip calling the
        // callback with this row's key and the new value.
        if (!_loading) _write(Key, value);
    }
}
