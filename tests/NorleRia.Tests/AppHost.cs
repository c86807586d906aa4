using MauiHost;

namespace NorleRia.Tests;

/// <summary>
/// The program, started once for the tests that drive it, the way the start command starts it.
/// </summary>
public sealed class AppHost
{
    static readonly Lazy<HeadlessHost> Started = new(() =>
    {
        var host = HeadlessHost.Start(Directory.CreateTempSubdirectory("norleria-tests-").FullName, TextWriter.Null);
        host.InputEnded = true;
        host.WaitIdle(50);
        return host;
    });

    public HeadlessHost Host => Started.Value;

    /// <summary>Runs <paramref name="work"/> on the UI thread, then waits for the program to settle.</summary>
    public T Run<T>(Func<T> work)
    {
        var result = Host.Ui.Invoke(work).GetAwaiter().GetResult();
        Host.WaitIdle(50);
        return result;
    }
}

[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<AppHost>;
