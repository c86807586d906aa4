using NorleRia.FileLoading.Loaders;

namespace NorleRia.FileLoading;

/// <summary>The result of parsing one .nessus file: the parsed file, or why there is none.</summary>
public sealed record NessusParseOutcome(string FilePath, ParsedNessusFile? File, string? Error, bool OutOfMemory)
{
    public bool Succeeded => File != null;

    public static NessusParseOutcome Parsed(ParsedNessusFile file) => new(file.FilePath, file, null, false);
    public static NessusParseOutcome Failed(string path, string message) => new(path, null, message, false);
    public static NessusParseOutcome NoMemory(string path) =>
        new(path, null, "Not enough memory to read the file.", true);
}
