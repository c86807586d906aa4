/*
 * Shapes for System.Text.Json to read two list files, each an optional meta block plus an items
 * object whose keys become dictionary keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using NorleRia.Helpers;

namespace NorleRia.Helpers
{
    public sealed class CciListFile
    {
        [JsonPropertyName("meta")]
        public ReferenceMeta? Meta { get; set; }

        /// <summary>
        /// Starts empty, so a file without items gives an empty dictionary.
        /// </summary>
        [JsonPropertyName("items")]
        public Dictionary<string, CciEntry> Items { get; set; } = new();

    }
    public sealed class CciEntry
    {
        /// <summary>
        /// The short JSON names d and c fill these properties.
        /// </summary>
        [JsonPropertyName("d")]
        public string Definition { get; set; } = string.Empty;
        [JsonPropertyName("c")]
        public string Control { get; set; } = string.Empty;

    }

    public sealed class CweCciFile
{
    [JsonPropertyName("meta")]
    public ReferenceMeta? Meta { get; set; }

    /// <summary>
    /// Each key's JSON array becomes a list of strings.
    /// </summary>
    [JsonPropertyName("items")]
    public Dictionary<string, List<string>> Items { get; set; } = new();

}
}
