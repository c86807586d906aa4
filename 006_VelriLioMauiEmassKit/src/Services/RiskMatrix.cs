using System.Linq;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// A 5×5 residual-risk table. Rows are a Severity; columns are a Likelihood or an Impact; the
/// body is the Residual Risk Level.
/// </summary>
public sealed class RiskMatrix
{
    /// <summary>
    /// The standard table, by value: [severity][likelihood or impact] → residual risk. Never
    /// edited, so a host can hold the standard matrix beside a changed one.
    /// </summary>
    public static readonly string[][] Standard =
    [
        ["Very Low", "Very Low", "Low", "Low", "Low"],
        ["Very Low", "Low", "Low", "Low", "Moderate"],
        ["Very Low", "Low", "Moderate", "Moderate", "High"],
        ["Very Low", "Low", "Moderate", "High", "Very High"],
        ["Very Low", "Low", "Moderate", "High", "Very High"],
    ];

    /// <summary>
    /// Each row is a private copy, filled by Reset.
    /// </summary>
    private readonly string[][] _cells = new string[5][];

    public RiskMatrix(string rowName, string columnName)
    {
        RowName = rowName;
        ColumnName = columnName;
        // Without this every row would be null and Lookup or Set would throw.
        Reset();
    }

    /// <summary>The name of the row axis.</summary>
    public string RowName { get; }

    /// <summary>The name of the column axis.</summary>
    public string ColumnName { get; }

    /// <summary>The residual risk at a row and a column, or null where either is not a scoring level.</summary>
    public string? Lookup(string? row, string? column)
    {
        var r = PoamRiskRules.Rank(row);
        var c = PoamRiskRules.Rank(column);

        // For example, row index 2 and column index 4 read "High" in the standard table.
        return r >= 0 && c >= 0 ? _cells[r][c] : null;
    }

    /// <summary>
    /// Sets one cell. Returns false — and leaves the matrix as it was — when the row, the column
    /// or the value is not one of the scoring levels.
    /// </summary>
    public bool Set(string? row, string? column, string? value)
    {
        var r = PoamRiskRules.Rank(row);
        var c = PoamRiskRules.Rank(column);
        // The stored text is whatever Level returns, not the raw argument.
        var level = PoamRiskRules.Level(value);

        // All three are checked before any write, so a rejected call changes nothing.
        if (r < 0 || c < 0 || level is null)
        {
            return false;
        }

        _cells[r][c] = level;

        return true;
    }

    /// <summary>Back to the standard values.</summary>
    public void Reset()
    {
        for (var r = 0; r < _cells.Length; r++)
        {
            // The clone keeps Set from writing into the shared Standard table, which would also
            // make IsStandard always true.
            _cells[r] = (string[])Standard[r].Clone();
        }
    }

    /// <summary>Whether every cell still has the standard value.</summary>
    public bool IsStandard => Enumerable
        .Range(0, _cells.Length)
        .All(r => _cells[r].SequenceEqual(Standard[r]));
}
