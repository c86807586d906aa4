using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels {
  /// <summary>
  /// One editable POAM risk-level matrix — a grid with several values. The levels define the grid's shape.
  /// </summary>
  public sealed partial class RiskMatrixOption : ObservableObject {
    private readonly string _name;
    private readonly RiskMatrix _matrix;
    private readonly Action<string, string> _write;
    private readonly Action _changed;

    /// <summary>The risk levels, in order — the grid's columns across the top and its rows down the side.</summary>
    public IReadOnlyList<string> Columns { get; } = PoamRiskRules.Levels;

    public RiskMatrixOption(string name, string title, RiskMatrix matrix, Action<string, string> write, Action changed) {
      _name = name;
      _matrix = matrix;
      _write = write;
      _changed = changed;
      Title = title;
      // Row and column use the same levels, so the grid is square.
      Rows = PoamRiskRules.Levels.Reverse().Select(row => new RiskMatrixRowOption(row, PoamRiskRules.Levels
        .Select(col => new RiskMatrixCellOption(row, col, matrix.Lookup(row, col) ?? "", Save)).ToList())).ToList();
      IsStandard = matrix.IsStandard;
    }

    public string Title { get; }

    /// <summary>The matrix's axes, stated once — the grid itself only shows the levels.</summary>
    public string Axes => _matrix.RowName + " down the side, " + _matrix.ColumnName + " across the top";
    public string RowName => _matrix.RowName;

    [ObservableProperty] private bool _isStandard;

    public IReadOnlyList<RiskMatrixRowOption> Rows { get; }

    /// <summary>Wipes every override, leaving the standard matrix back in force.</summary>
    [RelayCommand]
    void Reset() {
      _write(_name, "");
      // Reload so the cells and IsStandard show what the matrix holds after the write.
      Reload();
      _changed();
    }

    /// <summary>
    /// Saves only when every cell holds a real risk level.
    /// </summary>
    void Save() {
      var cells = Rows.SelectMany(r => r.Cells).ToList();
      // One cell without a real level blocks the whole write, so a half-edited grid is never
      // stored and stays only on screen.
      if (cells.Any(c => PoamRiskRules.Level(c.Value) == null))
        return;
      var levels = PoamRiskRules.Levels;
      // Serializes row by row in Levels order, not the reversed display order, with one value per
      // cell joined by "|". With three levels that is nine values: the first row's three, then the
      // second's, then the third's.
      var value = string.Join("|", levels.SelectMany(r => levels, (r, c) => cells.First(x => x.Row == r && x.Column == c).Value));
      _write(_name, value);
      IsStandard = _matrix.IsStandard;
      _changed();
    }

    public void Reload() {
      foreach (var cell in Rows.SelectMany(r => r.Cells))
        cell.Load(_matrix.Lookup(cell.Row, cell.Column) ?? "");
      IsStandard = _matrix.IsStandard;
    }
  }

  /// <summary>One row of the grid.</summary>
  public sealed class RiskMatrixRowOption {
    public RiskMatrixRowOption(string level, IReadOnlyList<RiskMatrixCellOption> cells) {
      Level = level;
      Cells = cells;
    }

    public string Level { get; }
    public IReadOnlyList<RiskMatrixCellOption> Cells { get; }
  }

  /// <summary>One cell of the grid — one row/column combination's risk level.</summary>
  public sealed partial class RiskMatrixCellOption : ObservableObject {
    private readonly Action _save;
    private bool _loading;

    public RiskMatrixCellOption(string row, string column, string value, Action save) {
      Row = row;
      Column = column;
      _save = save;
      Load(value);
    }

    public IReadOnlyList<string> Levels { get; } = PoamRiskRules.Levels;
    public string Row { get; }
    public string Column { get; }

    [ObservableProperty] private string _value = "";

    /// <summary>Sets the cell silently, without writing anything back to the override.</summary>
    public void Load(string value) {
      // The flag keeps Reload from saving after each cell while later cells still hold old values.
      _loading = true;
      Value = value;
      _loading = false;
    }

    partial void OnValueChanged(string value) {
      // Only a real level triggers a save. Anything else waits until it is corrected.
      if (!_loading && PoamRiskRules.Level(value) != null)
        _save();
    }
  }
}
