using DocumentFormat.OpenXml.Packaging;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Services;
using NorleRia.ViewModels;
using NorleRia.Views;
using A = DocumentFormat.OpenXml.Drawing;

namespace NorleRia.Tests;

/// <summary>The Reports page's PowerPoint tab: slides of the loaded findings, built and saved from the view.</summary>
[Collection("app")]
public class SlideBuilderTests(AppHost app)
{
    /// <summary>A second scan: one more critical finding and a high one, on another host.</summary>
    const string Monthly = """
        <?xml version="1.0" ?>
        <NessusClientData_v2>
          <Report name="Monthly">
            <ReportHost name="10.0.1.5"><HostProperties>
              <tag name="HOST_END">Fri Mar  3 09:00:00 2023</tag>
              <tag name="host-ip">10.0.1.5</tag>
              <tag name="hostname">gamma</tag>
            </HostProperties>
              <ReportItem port="8080" svc_name="www" protocol="tcp" severity="4" pluginID="171340" pluginName="Apache Tomcat RCE"/>
              <ReportItem port="443" svc_name="www" protocol="tcp" severity="3" pluginID="42873" pluginName="SSL Medium Strength Cipher Suites"/>
            </ReportHost>
          </Report>
        </NessusClientData_v2>
        """;

    string Do(string command) => app.Run(() => Screen.Execute(app.Host, command));

    static void WaitFor(Func<bool> condition)
    {
        var start = Environment.TickCount64;
        while (!condition() && Environment.TickCount64 - start < 20_000)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    /// <summary>Runs <paramref name="test"/> with both scans loaded, then puts the root page and the tables back.</summary>
    void WithScans(Action<FlyoutPage> test)
    {
        var store = app.Host.Services.GetRequiredService<NessusDataStore>();
        var loader = app.Host.Services.GetRequiredService<NessusXmlLoader>();
        string[] scans = [LoadingTests.Write("weekly.nessus", LoadingTests.Scan), LoadingTests.Write("monthly.nessus", Monthly)];
        foreach (var scan in scans)
            LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        var root = (FlyoutPage)app.Host.Window.Page!;
        var shown = root.Detail;
        try { test(root); }
        finally
        {
            app.Run(() => root.Detail = shown);
            LoadingTests.Ui(app, () => loader.UnloadAsync(scans, store));
        }
    }

    /// <summary>Shows a new slide builder on the root page, as the Reports page's tab holds it.</summary>
    SlideBuilderViewModel Show(FlyoutPage root)
    {
        // Handlers come first, as a platform makes its views before it reports them loaded.
        var view = app.Run(() =>
        {
            var page = new ContentPage { Content = new SlideBuilderView() };
            app.Host.Attach(page);
            root.Detail = page;
            return (SlideBuilderView)page.Content;
        });
        return (SlideBuilderViewModel)view.BindingContext;
    }

    /// <summary>Exports through the saver's prompt; gives the deck's table rows ("cell | cell#fill") and all its text.</summary>
    (List<string> Rows, string Text) Export(SlideBuilderViewModel vm)
    {
        var deck = Path.Combine(Directory.CreateTempSubdirectory("slides-").FullName, "deck.pptx");
        app.Host.Answers.Enqueue(deck);
        Do("tap Export");
        WaitFor(() => vm.Status.StartsWith("Saved "));
        using var pptx = PresentationDocument.Open(deck, false);
        var slides = pptx.PresentationPart!.SlideParts.Select(p => p.Slide!).ToList();
        var rows = slides.SelectMany(p => p.Descendants<A.TableRow>()).Select(r => string.Join(" | ", r.Elements<A.TableCell>().Select(c =>
            c.InnerText + (c.TableCellProperties?.GetFirstChild<A.SolidFill>()?.RgbColorModelHex?.Val?.Value is { } fill ? "#" + fill : ""))));
        return (rows.ToList(), string.Concat(slides.Select(p => p.InnerText)));
    }

    [Fact]
    public void Chosen_columns_and_a_severity_filter_export_to_a_deck_and_a_saved_definition_reloads() => WithScans(root =>
    {
        var vm = Show(root);
        // The default ticks five columns: three stay, and Port joins them.
        Do("set Hostname false");
        Do("set PluginIDNoURL false");
        Do("set \"Plugin Name\" false");
        Do("set Port true");
        Assert.Equal(["Host IP", "Calculated Severity", "Port"], vm.SelectedColumns.Select(c => c.Name));
        Do("tap + Add Filter");
        Do("set High Critical");
        Assert.Equal("Critical", Assert.Single(vm.Filters).Value);
        WaitFor(() => vm.Preview == "2 findings on 1 slide, at 10 pt.");

        var (rows, _) = Export(vm);
        Assert.StartsWith("Saved 2 findings on 1 slide to ", vm.Status);
        Assert.Equal("Host IP | Calculated Severity | Port", rows[0]);
        Assert.Equal(["10.0.0.1 | Critical | 445", "10.0.1.5 | Critical | 8080"], rows.Skip(1).Order());

        Do("set DefinitionNameEntry Critical ports");
        Do("tap Save");
        Assert.Contains("Critical ports", File.ReadAllText(Path.Combine(FileSystem.AppDataDirectory, "slide-definitions.json")));

        // A new start reads the definitions from the file; picking one fills the form again.
        var reloaded = Show(root);
        Assert.Equal(5, reloaded.SelectedColumns.Count);
        Do("set SavedPicker Critical ports");
        Assert.Equal(["Host IP", "Calculated Severity", "Port"], reloaded.SelectedColumns.Select(c => c.Name));
        Assert.Equal("Critical", Assert.Single(reloaded.Filters).Value);

        // An empty value is kept: "is" then matches blank cells, and every finding has a severity.
        Do("set Critical");
        Assert.Equal("", reloaded.Filters[0].Value);
        WaitFor(() => reloaded.Preview == "No findings match.");
        Do("tap Export");
        Assert.Equal("No findings match, so there's nothing to export.", reloaded.Status);
        Do("tap Delete");
        Assert.Empty(reloaded.SavedNames);
    });

    [Fact]
    public void The_Findings_Summary_starter_combines_rows_per_plugin_on_the_calculated_severity() => WithScans(root =>
    {
        var settings = app.Host.Services.GetRequiredService<ISettingsService>();
        app.Run(() => settings.UseDodSeverity = true);
        try
        {
            var vm = Show(root);
            Do("set StarterPicker Findings Summary");
            Do("tap New");
            Assert.Equal(["Calculated Severity", "PluginIDNoURL", "Plugin Name", "Host Count", "Finding Count"], vm.SelectedColumns.Select(c => c.Name));
            Assert.Equal(["highest", "one per row", "list the values", "hosts in the row", "findings in the row"],
                vm.SelectedColumns.Select(c => c.ShowAggregate ? SlideColumnItem.AggregateLabels[c.AggregateIndex] : c.Note));
            WaitFor(() => vm.Preview.Contains(" rows "));
            Assert.StartsWith("5 findings in 4 rows (one per Plugin ID) on 2 slides (a summary, then the table)", vm.Preview);

            // Sorted by severity, then by finding count; the severity cells take their colours.
            var (rows, text) = Export(vm);
            Assert.Equal([
                "Calculated Severity | Plugin ID | Plugin Name | Host Count | Finding Count",
                "Very High#91243E | 171340 | Apache Tomcat RCE | 1 | 1",
                "High#DD4B50 | 42873 | SSL Medium Strength Cipher Suites | 2 | 2",
                "High#DD4B50 | 155999 | Apache Log4j RCE | 1 | 1",
                "Moderate#F18C43 | 57608 | SMB Signing not required | 1 | 1"], rows);
            Assert.Contains("Findings by Calculated Severity", text);
        }
        finally { app.Run(() => settings.UseDodSeverity = false); }
    });
}
