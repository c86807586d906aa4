/*
 * Pairs a loaded document with its path and detected source format; IsLegacyFormat is true only
 * for legacy XML.
 */
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

public sealed class BaselineLoadResult
{
    public required BaselineDocument Document { get; init; }

    public required BaselineFileFormat SourceFormat { get; init; }

    public required string FilePath { get; init; }

    public bool IsLegacyFormat => SourceFormat == BaselineFileFormat.LegacyXml;
}
