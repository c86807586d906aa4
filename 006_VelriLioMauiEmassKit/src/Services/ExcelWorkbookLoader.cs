namespace VelriLio.Maui.EmassKit.Services;

/// <summary>Why a workbook could not be read.</summary>
public enum WorkbookLoadFailure
{
    None,
    FileNotFound,
    FileInUse,
    Invalid,
    NoWorksheets,
}

/// <summary>A workbook that could not be read, with the reason.</summary>
public sealed class WorkbookLoadException(WorkbookLoadFailure failure, string message) : Exception(message)
{
    public WorkbookLoadFailure Failure { get; } = failure;
}

/// <summary>
/// Clears the "downloaded from the internet" mark (the Zone.Identifier stream Windows keeps beside
/// a file) before a workbook is read, once the user agrees.
/// </summary>
public static class ExcelWorkbookLoader
{
    /// <summary>Asks whether to unblock the named file; set by the kit's registration.</summary>
    public static Func<string, Task<bool>>? UnblockPromptAsync { get; set; }

    /// <summary>Where the mark is kept: an alternate data stream, only on Windows.</summary>
    private static string ZonePath(string path) => path + ":Zone.Identifier";

    public static async Task EnsureUnblockedAsync(string path)
    {
        if (!OperatingSystem.IsWindows() || !File.Exists(ZonePath(path))) return;
        if (UnblockPromptAsync is null || !await UnblockPromptAsync(Path.GetFileName(path)))
            throw new WorkbookLoadException(WorkbookLoadFailure.Invalid, "The file is blocked: " + Path.GetFileName(path));
        File.Delete(ZonePath(path));
    }
}
