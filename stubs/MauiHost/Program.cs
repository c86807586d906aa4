// Stand-in for the MAUI platform: the program's start command. It starts NorleRia headless and
// reads commands from standard input; dialogs read their answers from it too.
using MauiHost;

await HeadlessHost.Start().ReadCommandsAsync();
