using System.Collections.ObjectModel;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Services;

namespace NorleRia.ViewModels;

/// <summary>
/// One tab of a row's detail drawer: the row's fields under the tab's key, each shown or hidden
/// by the user's choice stored per tab key and column (drawer.{key}.{column}).
/// </summary>
public partial class DrawerTabViewModel : ObservableObject
{
    private readonly ISettingsService _settings;

    public string Title { get; }
    public string Key { get; }

    /// <summary>The columns this tab shows, in order; null shows every column of the row.</summary>
    public IReadOnlyList<string>? Columns { get; init; }

    public ObservableCollection<DrawerField> Fields { get; } = [];

    /// <summary>True while the field chooser (show/hide switches) replaces the field list.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotChoosing))] private bool _isChoosing;
    public bool IsNotChoosing => !IsChoosing;

    public DrawerTabViewModel(string title, string key, ISettingsService settings)
    {
        Title = title;
        Key = key;
        _settings = settings;
    }

    /// <summary>Shows the row's values; columns the row's table lacks are skipped.</summary>
    public void SetRow(DataRowView row)
    {
        var table = row.Row.Table;
        var columns = Columns?.Where(table.Columns.Contains) ?? table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
        Fields.Clear();
        foreach (var column in columns)
        {
            var field = new DrawerField(column, column, _settings)
            {
                Value = row[column]?.ToString() ?? string.Empty,
                IsVisible = _settings.GetDrawerFieldVisible(Key, column),
            };
            field.VisibilityChanged += f => _settings.SetDrawerFieldVisible(Key, f.ColumnName, f.IsVisible);
            Fields.Add(field);
        }
    }

    [RelayCommand]
    private void ToggleChooser() => IsChoosing = !IsChoosing;
}
