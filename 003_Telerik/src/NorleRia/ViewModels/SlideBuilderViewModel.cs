/*
 * Row models for a slide builder. SlideColumnItem keeps one chosen column's aggregate and note,
 * and sends move, remove and aggregate changes back to the owning SlideBuilderViewModel.
 * SlideFilterItem holds one filter rule as list indexes, calls its callback on any edit, and
 * rebuilds a FindingFilterRule from those indexes on demand.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;

namespace NorleRia.ViewModels;

/// <summary>A selected column and how its values should be combined, plus an optional note.</summary>
public sealed partial class SlideColumnItem : ObservableObject
{
    /// <summary>
    /// Positions are cast directly to and from FindingAggregate, so order and count must match that
    /// enum.
    /// </summary>
    public static string[] AggregateLabels { get; } = ["list the values", "count them", "highest", "lowest"];

    private readonly SlideBuilderViewModel _owner;

    partial void OnAggregateIndexChanged(int value) => _owner.AggregateChanged(Name, Aggregate);
    [ObservableProperty] private int _aggregateIndex;
    [ObservableProperty] private bool _showAggregate;
    [ObservableProperty] private string _note = string.Empty;

    public SlideColumnItem(string name, SlideBuilderViewModel owner, FindingAggregate aggregate)
    {
        Name = name;
        _owner = owner;
        // Sets the field rather than the property, so the owner is not notified during
        // construction.
        _aggregateIndex = (int)aggregate;
        UpCommand = new RelayCommand(() => owner.MoveColumn(name, -1));
        DownCommand = new RelayCommand(() => owner.MoveColumn(name, 1));
        RemoveCommand = new RelayCommand(() => owner.RemoveColumn(name));
    }

    public string Name { get; }
    public IRelayCommand UpCommand { get; }
    public IRelayCommand DownCommand { get; }
    public IRelayCommand RemoveCommand { get; }
    /// <summary>
    /// Clamping maps an out-of-range index to the nearest aggregate. For example, -1 reads as the
    /// first and 9 as the last.
    /// </summary>
    public FindingAggregate Aggregate => (FindingAggregate)Math.Clamp(AggregateIndex, 0, AggregateLabels.Length - 1);
}

/// <summary>One filter rule for the slide: which column to filter on, the operator, and an optional value.</summary>
public sealed partial class SlideFilterItem : ObservableObject
{
    public static string[] OperatorLabels { get; } =
        FindingFilterRule.Operators.Select(o => o.Label).ToArray();

    private readonly Action _changed;

    partial void OnColumnIndexChanged(int value) => _changed();
    partial void OnOperatorIndexChanged(int value)
    {
        // NeedsValue is derived from the operator, so the view must re-read it.
        OnPropertyChanged(nameof(NeedsValue));
        _changed();
    }
    partial void OnValueChanged(string value) => _changed();
    [ObservableProperty] private int _columnIndex;
    [ObservableProperty] private int _operatorIndex;
    [ObservableProperty] private string _value = string.Empty;

    public SlideFilterItem(List<string> columns, FindingFilterRule rule, Action changed, Action<SlideFilterItem> remove)
    {
        Columns = columns;
        _changed = changed;
        // IndexOf gives -1 for an unknown column, which Max turns into the first column. Unknown
        // operators fall back the same way.
        _columnIndex = Math.Max(0, columns.IndexOf(rule.Column));
        _operatorIndex = Math.Max(0, FindingFilterRule.Operators.ToList().FindIndex(o => o.Operator == rule.Operator));
        _value = rule.Value;
        RemoveCommand = new RelayCommand(() => remove(this));
    }

    public List<string> Columns { get; }
    public IRelayCommand RemoveCommand { get; }
    public bool NeedsValue => ToRule().NeedsValue;

    /// <summary>
    /// An out-of-range column index yields an empty column, whereas the operator index is clamped.
    /// </summary>
    public FindingFilterRule ToRule() => new()
    {
        Column = ColumnIndex >= 0 && ColumnIndex < Columns.Count ? Columns[ColumnIndex] : string.Empty,
        Operator = FindingFilterRule.Operators[Math.Clamp(OperatorIndex, 0, FindingFilterRule.Operators.Count - 1)].Operator,
        Value = Value ?? string.Empty
    };
}
