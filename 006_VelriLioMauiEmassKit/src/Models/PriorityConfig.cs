using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// The Priority Configuration: an ordered list of priority items, one per test-result source.
/// </summary>
public sealed class PriorityConfig
{
    /// <summary>
    /// Builds one item per source in TrSources.DefaultOrder, with empty prepend and append text and
    /// both flags off.
    /// </summary>
    public static PriorityConfig CreateDefault()
    {
        // A fresh list on each call, so editing one configuration never alters another.
        return new PriorityConfig
        {
            PriorityItems = TrSources.DefaultOrder
                .Select(s => new PriorityItem { Priority = s })
                .ToList(),
        };
    }

    /// <summary>Keyed in the same PascalCase as the rest of the project's JSON files.</summary>
    [JsonPropertyName("PriorityItems")]
    public List<PriorityItem> PriorityItems { get; set; } = new();
}

/// <summary>
/// One row of the Priority Configuration list.
/// </summary>
public sealed class PriorityItem
{
    /// <summary>One of <see cref="TrSources"/>' five labels.</summary>
    [JsonPropertyName("Priority")]
    public string Priority { get; set; } = string.Empty;

    /// <summary>Text placed before the Priority.</summary>
    [JsonPropertyName("PrependText")]
    public string PrependText { get; set; } = string.Empty;

    /// <summary>
    /// Text placed after the Priority; the attribute keeps the JSON key fixed even if the property
    /// is renamed.
    /// </summary>
    [JsonPropertyName("AppendText")]
    public string AppendText { get; set; } = string.Empty;

    /// <summary>When true, a line break is inserted before this Priority Item.</summary>
    [JsonPropertyName("AddLineBreak")]
    public bool AddLineBreak { get; set; }

    /// <summary>When true, this item is left out whenever it is not the first enabled item.</summary>
    [JsonPropertyName("ExcludeWhenSecondary")]
    public bool ExcludeWhenSecondary { get; set; }
}
