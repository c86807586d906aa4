using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.ViewModels;

namespace NorleRia.Tests;

/// <summary>The Reports page: the Report Builder, the DVL, hardware and host-info tables.</summary>
[Collection("app")]
public class ReportsPageTests(AppHost app)
{
    NessusDataStore Store => app.Host.Services.GetRequiredService<NessusDataStore>();
    NessusXmlLoader Loader => app.Host.Services.GetRequiredService<NessusXmlLoader>();

    [Fact]
    public void Report_builder_writes_the_chosen_sections_as_a_workbook_and_a_pdf()
    {
        var path = LoadingTests.Write("weekly.nessus", LoadingTests.Scan);
        LoadingTests.Ui(app, () => Loader.LoadAsync(path, Store));
        var dir = Directory.CreateTempSubdirectory("reports-").FullName;
        try
        {
            var vm = app.Host.Services.GetRequiredService<ReportBuilderViewModel>();
            app.Run(() =>
            {
                vm.SelectNoneCommand.Execute(null);
                vm.Sections.Single(s => s.Key == "findings").IsSelected = true;
                vm.Sections.Single(s => s.Key == "hardware").IsSelected = true;
                vm.ReportTitle = " ";
                return 0;
            });
            app.Host.Answers.Enqueue(Path.Combine(dir, "r.xlsx"));
            LoadingTests.Ui(app, () => vm.GenerateCommand.ExecuteAsync(null));
            using (var workbook = new XLWorkbook(Path.Combine(dir, "r.xlsx")))
                Assert.Equal(["Findings", "Hardware"], workbook.Worksheets.Select(w => w.Name));

            app.Run(() => vm.SelectedFormat = "PDF");
            app.Host.Answers.Enqueue(Path.Combine(dir, "r.pdf"));
            LoadingTests.Ui(app, () => vm.GenerateCommand.ExecuteAsync(null));
            Assert.StartsWith("Saved", vm.Status);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(dir, "r.pdf"))[..4]);
        }
        finally
        {
            LoadingTests.Ui(app, () => Loader.UnloadAsync([path], Store));
        }
    }
}
