namespace NorleRia.Helpers;

/// <summary>
/// Per-parse string de-duplication: equal cell values share one instance, so a file's many rows
/// hold each distinct text once.
/// </summary>
public sealed class StringPool
{
    private readonly Dictionary<string, string> _pool = new(StringComparer.Ordinal);

    /// <summary>The pooled instance equal to <paramref name="value"/>; null becomes "".</summary>
    public string Intern(string? value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        lock (_pool)
        {
            if (_pool.TryGetValue(value, out var pooled)) return pooled;
            _pool[value] = value;
            return value;
        }
    }
}
