namespace VelriLio.Maui.Baseline.Models;

/// <summary>
/// V-number keyed exception-type/comment record.
/// </summary>
public sealed class ExceptionEntry
{
    /// <summary>
    /// Holds the finding's V-number, which is the lookup key for every exception operation.
    /// </summary>
    public string Id { get; set; } = "";
    public string Type { get; set; } = "";
    public string Comment { get; set; } = "";
}

/// <summary>Values written to ExceptionEntry.Type.</summary>
public static class ExceptionTypes
{
    /// <summary>
    /// NotDefined is the only value in mixed case and is not mapped by ToDisplay. It is shown as
    /// stored.
    /// </summary>
    public const string NotDefined = "Not Defined";
    public const string Documented = "documented";
    public const string FalsePositive = "falsepositive";
    public const string Misleading = "misleading";

    /// <summary>Display label for a <paramref name="type"/> value.</summary>
    public static string ToDisplay(string type) => type switch
    {
        Documented => "Documented",
        FalsePositive => "False Positive",
        Misleading => "Misleading",
        _ => type,
    };
}
