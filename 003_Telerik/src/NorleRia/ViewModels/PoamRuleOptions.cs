/*
 * Two observable rows bind risk-rule settings to the UI. One toggles whether a field is required
 * and reports changes through its write callback; the other edits one rule value through read and
 * write callbacks keyed by that value's key. Each row ignores changes made while it is loading, so
 * filling it in does not write back to storage. Value edits are trimmed, normalised and validated,
 * then reloaded from storage.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Services;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels;

public sealed partial class PoamFieldRuleOption : ObservableObject
{
    readonly Action<string, bool> _write;
    /// <summary>
    /// Set only around the constructor's IsRequired assignment, so the initial value is not passed
    /// to _write.
    /// </summary>
    readonly bool _loading;

    public string Key { get; }
    public string DisplayName { get; }
    public string Hint { get; }
    public bool HasHint => Hint.Length > 0;
    public ObservableCollection<PoamRuleValueOption> Values { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowValues))]
    bool _isRequired = true;

    public bool ShowValues => IsRequired && Values.Count > 0;

    public PoamFieldRuleOption(
        string key, string displayName, bool required, Action<string, bool> write, string hint = "")
    {
        Key = key;
        DisplayName = displayName;
        Hint = hint;
        _write = write;
        _loading = true;
        IsRequired = required;
        _loading = false;
    }

    partial void OnIsRequiredChanged(bool value)
    {
        if (!_loading) _write(Key, value);
    }
}

public sealed partial class PoamRuleValueOption : ObservableObject
{
    private readonly PoamRuleValue _value;
    private readonly Func<string, string> _read;
    private readonly Action<string, string> _write;
    private bool _loading;

    public IReadOnlyList<string> Levels { get; } = PoamRiskRules.Levels;

    [ObservableProperty]
    private string _text = "";

    public PoamRuleValueOption(PoamRuleValue value, Func<string, string> read,
        Action<string, string> write)
    {
        _value = value;
        _read = read;
        _write = write;
        Load();
    }

    public string Label => _value.Label;
    public string Default => _value.Default;
    public bool IsRating => _value.Kind == PoamRuleValueKind.Rating;
    public bool IsText => !IsRating;

    public Keyboard Keyboard => _value.Kind == PoamRuleValueKind.Number
        ? Keyboard.Numeric
        : Keyboard.Default;

    /// <summary>
    /// A rating choice commits at once, but only when it names a known level; text and number edits
    /// wait for Commit.
    /// </summary>
    partial void OnTextChanged(string value)
    {
        if (!_loading && IsRating && PoamRiskRules.Level(value) != null) Commit();
    }

    [RelayCommand]
    public void Commit()
    {
        if (_loading) return;
        var value = (Text ?? "").Trim();
        // Entering the default in any casing stores an empty string, so storage keeps only
        // overrides; with a default of "5", typing "5" writes "".
        if (string.Equals(value, Default, StringComparison.OrdinalIgnoreCase)) value = "";

        // A number must parse and lie between 0 and 10000; "-1" or "abc" is not written, and Load
        // then shows the stored text again.
        var valid = value.Length == 0 || _value.Kind switch
        {
            PoamRuleValueKind.Rating => PoamRiskRules.Level(value) != null,
            PoamRuleValueKind.Number =>
                int.TryParse(value, out var n) && n >= 0 && n <= 10_000,
            _ => true
        };
        // The write is skipped when the trimmed stored value already matches.
        if (valid && value != _read(_value.Key).Trim()) _write(_value.Key, value);
        Load();
    }

    private void Load()
    {
        _loading = true;
        var value = _read(_value.Key);
        // An empty or whitespace-only stored value is shown as Default.
        Text = string.IsNullOrWhiteSpace(value) ? Default : value;
        _loading = false;
    }
}
