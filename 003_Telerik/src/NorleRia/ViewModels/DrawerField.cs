using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using NorleRia.Services;

namespace NorleRia.ViewModels
{
    /// <summary>
    /// One row of the findings drawer: a field's label, its value, and the value's clickable id links.
    /// Changing IsVisible raises VisibilityChanged.
    /// </summary>
    public partial class DrawerField : ObservableObject
    {
        private readonly ISettingsService _settings;

        public string Name { get; }
        public string ColumnName { get; }
        public bool WideColumn { get; init; }
        public bool IsHeading { get; init; }
        public bool IsField => !IsHeading;

        /// <summary>Spans both stack-list columns — section headers, and any value long or multiline enough to need the width.</summary>
        public bool IsWide => IsHeading || WideColumn || Value.Length > 60 || Value.Contains('\n');

        /// <summary>
        /// Every property derived from Value must be listed here, or the drawer keeps showing its
        /// old links, tip, match and width after Value changes.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Links), nameof(Url), nameof(HasUrl), nameof(HasSingleLink), nameof(LinkTip), nameof(IsSelectable), nameof(HasMatch), nameof(IsWide))]
        private string _value = string.Empty;
        [ObservableProperty]
        private bool _isVisible = true;
        [ObservableProperty]
        private bool _isFocused;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMatch))]
        private string _highlight = string.Empty;

        /// <summary>The value's id links.</summary>
        public IReadOnlyList<FieldLink> Links => NessusLinks.BuildLinks(ColumnName, Value, _settings.EmassBaseUrl);

        /// <summary>The first link's address.</summary>
        public string? Url => Links.Count > 0 ? Links[0].Url : null;

        public bool HasUrl => Links.Count > 0;
        public bool HasSingleLink => Links.Count == 1;

        /// <summary>Hover hint: the address of the one id a field carries, or a how-to when it carries several.</summary>
        public string? LinkTip => Links.Count switch { 0 => null, 1 => $"Open {Links[0].Url}", _ => "Click an id to open it in your browser" };

        /// <summary>The text cell is text-selectable only while nothing on it is clickable.</summary>
        public bool IsSelectable => !HasUrl;

        public event Action<DrawerField>? VisibilityChanged;

        public DrawerField(string name, string columnName, ISettingsService settings)
        {
            Name = name;
            ColumnName = columnName;
            _settings = settings;
        }

        /// <summary>
        /// The length check keeps an empty search term from matching every field, since Contains
        /// with an empty string is always true.
        /// </summary>
        public bool HasMatch => Highlight.Length > 0 && Value.Contains(Highlight, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Fires after the new value is stored, so handlers read the updated IsVisible.
        /// </summary>
        partial void OnIsVisibleChanged(bool value) => VisibilityChanged?.Invoke(this);

        /// <summary>Opens one id link in the default browser — the given address, or the single link when none is given. No-op with no address.</summary>
        [RelayCommand]
        private async Task OpenUrl(string? url)
        {
            // A null address means the row itself was clicked; that opens a link only when the
            // value holds exactly one.
            url ??= HasSingleLink ? Url : null;
            if (string.IsNullOrEmpty(url))
                return;
            try { await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url)); }
            catch (Exception) { /* a bad address or a missing browser mustn't crash the drawer */ }
        }
    }
}
