namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// Messages grouped per field, joined by line breaks in the order they came, for the dialog's Message column,
/// so the dialog does not need to know how many checks report on a field.
/// </summary>
public sealed class FieldMessages
{
    public static readonly FieldMessages Empty = new([]);

    private readonly Dictionary<string, string> _byField = new(StringComparer.OrdinalIgnoreCase);

    public FieldMessages(IEnumerable<(string Field, string Message)> messages)
    {
        foreach (var (field, message) in messages)
        {
            // Field names match without regard to case, so "Comments" and "comments" share one
            // entry; later messages append below earlier ones.
            _byField[field] = _byField.TryGetValue(field, out var existing)
                ? existing + Environment.NewLine + message
                : message;
        }
    }

    /// <summary>
    /// An unknown field gives an empty string, never null, so the column can bind directly.
    /// </summary>
    public string this[string field] => _byField.TryGetValue(field, out var message) ? message : "";
}
