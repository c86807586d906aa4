/*
 * Exercises the Options page end to end through the host's screen commands, then checks the effect
 * in the services and static rule classes the page feeds. Each step goes through Do, which runs
 * Screen.Execute on the app's UI thread and returns the screen's text. Effects that land
 * asynchronously are polled with WaitFor rather than awaited. The tests share the app fixture of
 * the "app" collection, so each puts back what it changed (the page shown, the loaded scan, rules,
 * theme, AI switch) in a finally block or by setting values back. The theory at the end tests the
 * rule-value option on its own, with a dictionary as its store.
 */
using System.Data;
using ChatServer;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.DataStores;
using NorleRia.FileLoading.Loaders;
using NorleRia.Data;
using NorleRia.Helpers;
using NorleRia.Services;
using NorleRia.Views;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.Tests;

/// <summary>The Options page, driven through the host's screen: settings, POA&amp;M rules, reference data and the AI tab.</summary>
[Collection("app")]
public class OptionsPageTests(AppHost app)
{
    const string Esu = "Plugin ids that show extended support (ESU)";
    const string Thin = "Shorter than (characters) is thin";

    /// <summary>
    /// Runs one screen command on the UI thread and returns the screen's text reply, which the
    /// tests match exactly (for example "page: Options") or search.
    /// </summary>
    string Do(string line) => app.Run(() => Screen.Execute(app.Host, line));

    /// <summary>
    /// Polls the condition every 50 ms for up to 10 seconds, then asserts it once more, so a
    /// timeout fails the test at the wait itself.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        var start = Environment.TickCount64;
        // TickCount64 counts milliseconds since system start, so the 10_000 limit is a plain
        // elapsed-time check.
        while (!condition() && Environment.TickCount64 - start < 10_000)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    /// <summary>The kit's unsupported-software check on an open item that lacks the AP.</summary>
    static bool UnsupportedFlagged() => PoamControlRules.Check(new ControlRuleRow(null, "AC-02a", "High", true),
        new FindingFacts(null, true, false), []).Any(i => i.Rule == ControlRule.UnsupportedControls);

    /// <summary>
    /// One long flow in order: each step relies on the scan loaded at the start and on the Options
    /// page still being open; the finally block unloads the scan and shows the page that was shown
    /// before.
    /// </summary>
    [Fact]
    public void Options_page_saves_rules_into_the_kit_imports_reference_data_and_drafts_through_the_AI_tab()
    {
        // Remembered so the finally block can show the same page again for the next test in the
        // shared app.
        var shown = RootNavPage.ShownPageKey;
        var settings = app.Host.Services.GetRequiredService<ISettingsService>();
        var store = app.Host.Services.GetRequiredService<NessusDataStore>();
        var loader = app.Host.Services.GetRequiredService<NessusXmlLoader>();
        // A CWE 502 element is added after the CVE, so that finding can map through the CWE-CCI
        // file imported later.
        var scan = LoadingTests.Write("options.nessus", LoadingTests.Scan.Replace("<cve>CVE-2021-44228</cve>", "<cve>CVE-2021-44228</cve><cwe>502</cwe>"));
        LoadingTests.Ui(app, () => loader.LoadAsync(scan, store));
        DataRow Row(string plugin) => store._dtVulns.AsEnumerable().Single(r => (string)r["Filename/Path"] == scan && (string)r["PluginIDNoURL"] == plugin
            && (string)r["Host IP"] == "10.0.0.1");
        // The local chat completions server is disposed when the method ends, after the finally
        // block has run.
        using var server = ChatCompletionsServer.Start();
        try
        {
            Assert.Equal("page: Options", Do("go Options"));
            Do("go Options \"Business Rules\"");
            Assert.Contains("TabViewItem \"POA&M Rules\"", Do("show"));

            // The severity scheme reaches the loaded findings at once.
            Do("set UseDodSeverity True");
            // Calculated Severity is recomputed asynchronously, so it is polled; the scheme is
            // switched off right after so later steps and tests see the default scheme.
            WaitFor(() => (string)Row("155999")["Calculated Severity"] == "High");
            Do("set UseDodSeverity False");

            // A rule value and a correction switch land in the kit's rules, and a new start applies them again.
            Do($"set \"{Esu}\" 12345");
            Do($"tap Save {Esu}");
            Do("set CorrectionRules.UnsupportedControls False");
            // Saving the field and flipping the switch update the static PoamCorrectionRules at
            // once, with no restart.
            Assert.Equal(["12345"], PoamCorrectionRules.ExtendedSupportIds);
            Assert.False(UnsupportedFlagged());
            // Clearing the static rules and then building a SettingsService over the same
            // preferences store shows that startup pushes the saved values back into the kit; the
            // instance itself is discarded.
            PoamCorrectionRules.ResetToDefaults();
            PoamCorrectionRules.ExtendedSupportIds = [];
            _ = new SettingsService(new UserSettings(), app.Host.Services.GetRequiredService<IPreferencesStore>(), new SettingsKitSyncService());
            Assert.Equal(["12345"], PoamCorrectionRules.ExtendedSupportIds);
            Assert.False(UnsupportedFlagged());
            // Restores the switch and saves an empty ESU field, so the kit's rules end as they
            // began.
            Do("set CorrectionRules.UnsupportedControls True");
            Do($"set \"{Esu}\" ");
            Do($"tap Save {Esu}");
            Assert.True(UnsupportedFlagged());
            Assert.Empty(PoamCorrectionRules.ExtendedSupportIds);

            // A risk seed picked on the page is the seed the kit applies.
            var high = app.Run(() => Screen.Walk(app.Host.ShownPage!).OfType<Picker>().First(p => p.BindingContext is ViewModels.RiskSeedOption { RawSeverity: "High" }));
            app.Run(() => high.SelectedItem = "Moderate");
            Assert.Equal("Moderate", PoamRiskRules.GetSeed("High").Severity);
            app.Run(() => high.SelectedItem = "High");
            Assert.Equal("High", PoamRiskRules.GetSeed("High").Severity);

            // A number field refuses text: nothing is stored and the field shows the value in force.
            Do($"set \"{Thin}\" abc");
            Do($"tap Save {Thin}");
            Assert.Contains($"Entry @{Thin} \"40\"", Do("show"));
            Assert.Equal("", settings.GetPoamRuleValue("MinImpactDescriptionLength"));
            Assert.Equal(40, PoamRiskRules.MinImpactDescriptionLength);

            // Reference data: the CWE-CCI mapping and the CCI list fill the findings' CCI columns.
            var mapping = LoadingTests.Write("cwe-cci.json", """{"mappings":{"CWE-502":{"primary":{"cci":"CCI-002605"}}}}""");
            var list = LoadingTests.Write("U_CCI_List.xml", """
                <cci_list xmlns="http://iase.disa.mil/cci"><metadata><version>2024-01</version><publishdate>2024-01-02</publishdate></metadata>
                <cci_items><cci_item id="CCI-002605"><definition>Install security-relevant software updates.</definition>
                <references><reference title="NIST SP 800-53 Revision 5" index="SI-2 c" /></references></cci_item></cci_items></cci_list>
                """);
            Do("go Options General");
            // A queued answer is what the next file prompt returns; a file with no CCIs goes first
            // to check the refusal message.
            app.Host.Answers.Enqueue(LoadingTests.Write("not-cci.xml", "<list />"));
            Do("tap Update CCI List");
            WaitFor(() => Do("show").Contains("not-cci.xml was not imported: No CCIs found"));
            app.Host.Answers.Enqueue(mapping);
            Do("tap Update CWE-CCI");
            app.Host.Answers.Enqueue(list);
            Do("tap Update CCI List");
            // CCI Details fill in only once both files are in; plugin 57608 has no CWE mapping, so
            // it keeps the default CCI-000366.
            WaitFor(() => ((string)Row("155999")["CCI Details"]).Contains("Install security-relevant software updates."));
            Assert.Equal("CCI-002605", Row("155999")["CCI"]);
            Assert.StartsWith("CCI-002605 · SI-2 c", (string)Row("155999")["CCI Details"]);
            Assert.Equal("CCI-000366 (default)", Row("57608")["CCI"]);
            // The label is built from the list's metadata version, publish date and entry count.
            Assert.Contains("Label \"DISA CCI List 2024-01 · 2024-01-02 · 1 entries\"", Do("show"));

            // A wrong KEV file is refused and the imported catalog stays.
            var kev = LoadingTests.Write("kev.json", """{"vulnerabilities":[{"cveID":"CVE-2021-44228","dueDate":"2021-12-24"}]}""");
            var kevPath = Path.Combine(app.Host.Services.GetRequiredService<IResourceLoader>().AppDataDirectory, CisaKevData.FileName);
            app.Host.Answers.Enqueue(kev);
            // The first import writes the catalog to the app-data path; the wrong file that
            // follows must leave that file's text unchanged.
            Do("tap Update KEV");
            WaitFor(() => File.Exists(kevPath));
            app.Host.Answers.Enqueue(LoadingTests.Write("not-kev.json", """{"title":"not the catalog"}"""));
            Do("tap Update KEV");
            WaitFor(() => Do("show").Contains("not-kev.json was not imported: No KEV entries found"));
            Assert.Equal(File.ReadAllText(kev), File.ReadAllText(kevPath));

            // Reset drops the imported data: the finding falls back to the default CCI and the
            // list metadata is cleared.
            Do("tap Reset Reference Data");
            WaitFor(() => (string)Row("155999")["CCI"] == "CCI-000366 (default)");
            Assert.Null(CciData.ListMeta);

            // The AI tab, pointed at the chat stand-in, drafts text.
            Do("go Options AI");
            Do("set AiEnabled True");
            Do("set AiProvider Ollama");
            Do($"set AiEndpoint {server.Endpoint}");
            Do("set AiModelId llama3");
            // The status label reads Connected only after Connect & Save has reached the endpoint.
            Do("tap Connect & Save");
            WaitFor(() => Do("show").Contains("Label @AiStatus \"Connected.\""));
            Do("set AiTestPrompt Draft the impact of V-1001");
            Do("tap Send Test Prompt");
            // The expected reply is the server's draft for exactly this prompt.
            WaitFor(() => Do("show").Contains(ChatCompletionsServer.Draft("Draft the impact of V-1001")));
            // AI is switched off again so later tests start without it.
            Do("set AiEnabled False");
        }
        finally
        {
            // Unloading runs even after a failed assertion, so the shared store does not keep this
            // scan's rows.
            LoadingTests.Ui(app, () => loader.UnloadAsync([scan], store));
            Do($"go {shown}");
        }
    }

    /// <summary>
    /// Picks a built-in theme and then a custom swatch, checking the current theme, the live app
    /// resource and the saved choice each time; the finally block sets the main theme back.
    /// </summary>
    [Fact]
    public void The_theme_picker_applies_the_theme_or_swatch_picked_and_saves_it_for_the_next_start()
    {
        var shown = RootNavPage.ShownPageKey;
        var themes = app.Host.Services.GetRequiredService<IThemeService>();
        // Reads a key from the running application's resource dictionary; the calls wrap it in
        // app.Run so it runs on the UI thread.
        static object? Resource(string key) => Application.Current!.Resources[key];
        try
        {
            Do("go Options General");
            Do("set themePicker Purple Dark");
            WaitFor(() => themes.CurrentTheme == TelerikTheme.TelerikPurpleDark);
            Assert.Equal(ThemeService.GetBuiltInSwatch(TelerikTheme.TelerikPurpleDark)["RadAppSurfaceColor"], app.Run(() => Resource("RadAppSurfaceColor")));
            // The saved choice is a pair: a built-in theme with no swatch id, or, as the Umbra
            // step shows, no theme with a swatch id.
            Assert.Equal((TelerikTheme.TelerikPurpleDark, null), ThemeService.LoadSavedThemeChoice());

            Do("set themePicker Umbra");
            WaitFor(() => themes.ActiveCustomSwatchId == "Umbra");
            Assert.Equal(CustomSwatchManager.FindById("Umbra").Dictionary["RadAppSurfaceColor"], app.Run(() => Resource("RadAppSurfaceColor")));
            Assert.Equal((null, "Umbra"), ThemeService.LoadSavedThemeChoice());
            Assert.Contains("Picker #themePicker \"Umbra\"", Do("show"));
        }
        finally
        {
            // The lambda returns 0 because app.Run is given a function with a result.
            app.Run(() => { themes.SetTheme(TelerikTheme.TelerikMain); return 0; });
            Do($"go {shown}");
        }
    }

    /// <summary>
    /// Cases traced: " 60 " is trimmed and stored as 60. 40 equals the default, so nothing is
    /// stored. -1 and 10001 are out of range and 6.5 is not whole, so nothing is stored and the
    /// text goes back to 40.
    /// </summary>
    [Theory]
    [InlineData(" 60 ", "60", "60")]
    [InlineData("40", "", "40")]
    [InlineData("-1", "", "40")]
    [InlineData("10001", "", "40")]
    [InlineData("6.5", "", "40")]
    public void A_number_rule_value_stores_only_a_whole_number_in_range_other_than_its_default(string typed, string stored, string shown)
    {
        var values = new Dictionary<string, string>();
        // The option reads and writes through the two lambdas, so the dictionary holds exactly
        // what Commit saves.
        var option = new ViewModels.PoamRuleValueOption(PoamRuleValues.All.Single(v => v.Key == "MinImpactDescriptionLength"),
            k => values.GetValueOrDefault(k, ""), (k, v) => values[k] = v);
        option.Text = typed;
        // Commit checks the typed text, stores it or clears it, and rewrites Text with the value
        // in force.
        option.Commit();
        Assert.Equal(stored, values.GetValueOrDefault("MinImpactDescriptionLength", ""));
        Assert.Equal(shown, option.Text);
    }
}
