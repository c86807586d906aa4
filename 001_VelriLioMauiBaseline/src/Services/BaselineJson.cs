/*
 * Shared serializer options for baseline JSON: camelCase names written indented, read back with
 * case-insensitive property matching.
 */
using System.Text.Json;

namespace VelriLio.Maui.Baseline.Services;

public static class BaselineJson
{
    public static JsonSerializerOptions Options { get; } = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };
}
