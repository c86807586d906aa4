// Example: the caller of three eMASS kit views that NorleRia shows on no page. It starts NorleRia
// as the start command does, opens each view in a window of its own, as a host program would, and
// then reads the start command's commands. Each view resolves its own view model from the kit.
using MauiHost;
using VelriLio.Maui.EmassKit.Views;

var host = HeadlessHost.Start();
await host.Ui.Invoke(() =>
{
    var testResults = new TrExportView();
    // The view asks its host for the Create Test Results screen.
    testResults.CreateTestResultsRequested += (_, _) => Open("Create TR Import", new CreateTrImportView());
    Open("Test Results", testResults);
    Open("POA&M Report", new PoamReportView());
});
await host.ReadCommandsAsync();

static void Open(string title, View view) =>
    Application.Current!.OpenWindow(new Window(new ContentPage { Title = title, Content = view }) { Title = title });
