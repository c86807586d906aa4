// Stand-in for Telerik.Licensing: it only keeps the licence file path it is given.
namespace Telerik.Licensing;

public static class StartupSettings
{
    public static string? FilePath { get; private set; }

    public static void SetFilePath(string path) => FilePath = path;
}
