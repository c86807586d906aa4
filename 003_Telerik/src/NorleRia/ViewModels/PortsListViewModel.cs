using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.ViewModels;

public sealed record HostInfoField(string Name, string Value);

public sealed partial class SlideColumnChoice : ObservableObject
{
    public SlideColumnChoice(string name, Action<SlideColumnChoice> toggled)
    {
        _toggled = toggled;
        Name = name;
    }

    public string Name { get; }

    [ObservableProperty]
    private bool _isSelected;

    private readonly Action<SlideColumnChoice> _toggled;
    private bool _quiet;

    public void Set(bool selected)
    {
        // Set raises IsSelected change notifications for bindings but suppresses the toggled
        // callback, so code can sync the choice without being treated as a user toggle.
        _quiet = true;
        IsSelected = selected;
        _quiet = false;
    }

    partial void OnIsSelectedChanged(bool value)
    {
        // Only user-driven changes reach the callback.
        if (!_quiet) _toggled(this);
    }
}

public sealed class SlideColumnRow
{
    public SlideColumnRow(List<SlideColumnChoice> items) => Items = items;
    public List<SlideColumnChoice> Items { get; }
}

public sealed partial class SlideColumnGroup : ObservableObject
{
    public SlideColumnGroup(string name, List<SlideColumnChoice> columns)
    {
        Name    = name;
        Columns = columns;
        _isVisible = true;
        _rows      = [];
    }

    public string                 Name    { get; }
    public List<SlideColumnChoice> Columns { get; }

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private List<SlideColumnRow> _rows;

    /// <summary>
    /// Width below 1 is clamped to 1, since Chunk throws on zero; seven columns at width 3 give
    /// rows of 3, 3 and 1. Assigning a new list notifies bindings.
    /// </summary>
    public void Layout(int perRow) => Rows =
        Columns.Chunk(Math.Max(1, perRow))
               .Select(c => new SlideColumnRow(c.ToList()))
               .ToList();
}
