using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// A tickable field for the CVD export dialog; each change is reported back to its owner.
/// </summary>
public partial class CvdFieldChoice : ObservableObject
{
    private readonly Action<CvdFieldChoice> _changed;

    public CvdFieldChoice(string key, string displayName, bool isSelected, Action<CvdFieldChoice> changed)
    {
        Key = key;
        DisplayName = displayName;
        // The backing field is set directly so the initial value does not fire the change
        // callback.
        _isSelected = isSelected;
        _changed = changed;
    }

    public string Key { get; }
    public string DisplayName { get; }

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// The choice passes itself, so one handler can serve every field and tell them apart by Key.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => _changed(this);
}
