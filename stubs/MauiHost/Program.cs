// Stand-in for the MAUI platform: the program's start command. It starts NorleRia headless and
// reads commands from standard input; dialogs read their answers from it too.
using MauiHost;

var host = HeadlessHost.Start();
host.QuitRequested += () => Environment.Exit(0);
host.WaitIdle();
Console.WriteLine($"NorleRia started. {Screen.Execute(host, "help")}");

string? line;
while ((line = Console.ReadLine()) is not null)
{
    if (host.TryAnswer(line))
    {
        host.WaitIdle();
        continue;
    }
    if (line.Trim() is "quit" or "exit")
        break;
    if (line.Trim().Length == 0)
        continue;
    try
    {
        Console.WriteLine(await host.Ui.Invoke(() => Screen.Execute(host, line)));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"[error] {ex.GetBaseException().Message}");
    }
    host.WaitIdle();
}

// Questions still waiting take their defaults.
host.InputEnded = true;
host.TryAnswer(null);
host.WaitIdle();
