/*
 * Gives the Options page its settable values and commands. Most properties have no field of their
 * own: the getter reads the settings service and the setter writes through Set, which then raises
 * the change so the binding reads the stored value back. The constructor builds the POA&M rule
 * editors from the static rule tables and hands each option the settings setter it writes through.
 * Reference-data commands pick a file, run its import, send a change message where other views
 * depend on the data, and then raise a change for every property so the status lines refresh.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Data;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels;

/// <summary>
/// The Options page: each setting reads and writes <see cref="ISettingsService"/> straight through,
/// the reference-data updates import a picked file, and the POA&amp;M rule editors write the
/// settings that land in the eMASS kit's rules.
/// </summary>
public sealed partial class OptionsViewModel : ObservableObject
{
    /// <summary>
    /// Status text for a data set whose metadata is null or whose imported file does not exist.
    /// </summary>
    const string NotLoaded = "Not loaded";

    readonly ISettingsService _settings;
    readonly IFileService _files;
    readonly IResourceLoader _resources;
    readonly IThemeService _themes;

    public OptionsViewModel(ISettingsService settings, IFileService files, IResourceLoader resources, IThemeService themes)
    {
        _settings = settings;
        _files = files;
        _resources = resources;
        _themes = themes;
        // Built-in themes appear first under their display names, then custom swatches under their
        // ids, so SelectedTemplate's getter always yields one of these strings.
        Themes = [.. ThemeService.AllSwatches.Select(themes.GetThemeDisplayName), .. CustomSwatchManager.All.Select(s => s.Id)];

        // Each field rule starts from its stored required flag and gets the settings setter, so
        // toggling it writes straight back under the same key.
        foreach (var rule in PoamValidationRules.All)
            FieldRules.Add(new PoamFieldRuleOption(rule.Key, rule.DisplayName, settings.GetPoamFieldRequired(rule.Key), settings.SetPoamFieldRequired));
        // Correction rules also get their allowed values through WithValues. In the next loop,
        // risk-rule names come from their keys by putting a space before each capital that follows
        // a lowercase letter, so a key such as AbcDef shows as "Abc Def".
        foreach (var rule in PoamCorrectionRules.All)
            CorrectionRules.Add(WithValues(new PoamFieldRuleOption(rule.Key, rule.DisplayName, settings.GetPoamCorrectionRule(rule.Key), settings.SetPoamCorrectionRule)));
        // The rule values not under a correction rule belong to the risk rules.
        foreach (var key in PoamRuleValues.All.Select(v => v.Rule).Distinct().Except(PoamCorrectionRules.All.Select(r => r.Key)))
            RiskRules.Add(WithValues(new PoamFieldRuleOption(key, System.Text.RegularExpressions.Regex.Replace(key, "(?<=[a-z])(?=[A-Z])", " "),
                settings.GetPoamRiskRule(key), settings.SetPoamRiskRule)));
        // One seed editor per raw severity, filled from the current seed; on a change the callback
        // writes all three fields at once, writing null ones as empty strings.
        foreach (var raw in PoamRiskRules.RawSeverities)
            RiskSeeds.Add(new RiskSeedOption(raw, PoamRiskRules.GetSeed(raw),
                s => settings.SetRiskSeed(s.RawSeverity, s.Severity ?? "", s.RelevanceOfThreat ?? "", s.Impact ?? "")));
    }

    /// <summary>
    /// Adds one value editor for each value PoamRuleValues lists for the option's key; each editor
    /// reads and writes its own setting through the delegates. It returns the same option so the
    /// caller can add it inline.
    /// </summary>
    PoamFieldRuleOption WithValues(PoamFieldRuleOption option)
    {
        foreach (var value in PoamRuleValues.For(option.Key))
            option.Values.Add(new PoamRuleValueOption(value, _settings.GetPoamRuleValue, _settings.SetPoamRuleValue));
        return option;
    }

    /// <summary>Shows every setting as stored now.</summary>
    public void ReloadFromSettings() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so the notification makes the binding
    /// re-read the getter and show what was actually stored, even when the write stored nothing.
    /// </summary>
    void Set(Action write, [CallerMemberName] string? name = null)
    {
        write();
        OnPropertyChanged(name);
    }

    // --- Severity ---
    public bool UseDodSeverity { get => _settings.UseDodSeverity; set => Set(() => _settings.UseDodSeverity = value); }
    public bool SeverityCvssOverridesNessus { get => _settings.SeverityCvssOverridesNessus; set => Set(() => _settings.SeverityCvssOverridesNessus = value); }
    public bool SeverityTreatVeryHighAsHigh { get => _settings.SeverityTreatVeryHighAsHigh; set => Set(() => _settings.SeverityTreatVeryHighAsHigh = value); }
    public bool SeverityUseCatLabels { get => _settings.SeverityUseCatLabels; set => Set(() => _settings.SeverityUseCatLabels = value); }

    // --- Report settings ---
    public bool GroupSeparatorAddReturn { get => _settings.GroupSeparatorAddReturn; set => Set(() => _settings.GroupSeparatorAddReturn = value); }
    public bool AggregateHostsFirst { get => _settings.AggregateHostsFirst; set => Set(() => _settings.AggregateHostsFirst = value); }
    public bool ShortenFqdnHostnames { get => _settings.ShortenFqdnHostnames; set => Set(() => _settings.ShortenFqdnHostnames = value); }
    public bool FillHostnamesFromBaseline { get => _settings.FillHostnamesFromBaseline; set => Set(() => _settings.FillHostnamesFromBaseline = value); }
    public bool FillHostDescriptionsFromBaseline { get => _settings.FillHostDescriptionsFromBaseline; set => Set(() => _settings.FillHostDescriptionsFromBaseline = value); }

    /// <summary>A whole number is saved; anything else is not, and the stored value shows again.</summary>
    public string FindingHistoryGraceDaysText
    {
        // A typed "12" parses and is saved as 12. An empty string or "12.5" fails the parse, so
        // nothing is written, and the notification from Set puts the stored number back into the
        // box.
        get => _settings.FindingHistoryGraceDays.ToString();
        set => Set(() => { if (int.TryParse(value, out var days)) _settings.FindingHistoryGraceDays = days; });
    }

    public bool UseCweCci { get => _settings.UseCweCci; set => Set(() => _settings.UseCweCci = value); }
    public bool UseEpss { get => _settings.UseEpss; set => Set(() => _settings.UseEpss = value); }
    public string DefaultExportLocation { get => _settings.DefaultExportLocation; set => Set(() => _settings.DefaultExportLocation = value); }
    public bool ShowGuidedTours { get => _settings.ShowGuidedTours; set => Set(() => _settings.ShowGuidedTours = value); }
    public bool ShowDebugInformation { get => _settings.ShowDebugInformation; set => Set(() => _settings.ShowDebugInformation = value); }
    public string EmassBaseUrl { get => _settings.EmassBaseUrl; set => Set(() => _settings.EmassBaseUrl = value); }

    // --- Theme ---
    /// <summary>The built-in themes by name, then the custom swatches by id.</summary>
    public IReadOnlyList<string> Themes { get; }

    /// <summary>The theme in force; picking one applies it, and the theme service saves the choice for the next start.</summary>
    public string SelectedTheme
    {
        // An active custom swatch wins; otherwise this is the display name of the current built-in
        // theme, matching its entry in Themes.
        get => _themes.ActiveCustomSwatchId ?? _themes.GetThemeDisplayName(_themes.CurrentTheme);
        // Picking the theme already in force does nothing. The apply runs without being awaited,
        // so the setter returns before the theme changes.
        set { if (value is not null && value != SelectedTheme) _ = ApplyThemeAsync(value); }
    }

    async Task ApplyThemeAsync(string name)
    {
        // A name that is a custom swatch id goes to the swatch path; any other name is looked up
        // among the built-in display names.
        if (CustomSwatchManager.FindById(name) is not null)
            await _themes.SetCustomSwatchAsync(name);
        else
            await _themes.SetThemeAsync(ThemeService.AllSwatches.First(t => _themes.GetThemeDisplayName(t) == name));
        // Raised only after the apply completes, so the picker shows the theme now in force.
        OnPropertyChanged(nameof(SelectedTheme));
    }

    // --- POA&M rules ---
    public ObservableCollection<PoamFieldRuleOption> FieldRules { get; } = [];
    public ObservableCollection<PoamFieldRuleOption> CorrectionRules { get; } = [];
    public ObservableCollection<PoamFieldRuleOption> RiskRules { get; } = [];
    public ObservableCollection<RiskSeedOption> RiskSeeds { get; } = [];

    // --- Reference data ---
    public string CweStatus => CweData.Meta?.Summary() ?? NotLoaded;
    public string CweCciStatus => CciData.MapMeta?.Summary() ?? NotLoaded;
    public string CciListStatus => CciData.ListMeta?.Summary() ?? NotLoaded;
    public string EpssStatus => EpssData.Meta?.Summary() ?? NotLoaded;
    /// <summary>
    /// KEV has no metadata object, so its status comes from whether the imported file exists and
    /// from its last write time.
    /// </summary>
    public string KevStatus => File.Exists(KevPath) ? $"Imported {File.GetLastWriteTime(KevPath):yyyy-MM-dd}" : NotLoaded;

    /// <summary>What the last update or reset did, or why it failed.</summary>
    [ObservableProperty]
    string _refDataNote = "";

    /// <summary>
    /// The imported KEV file in app data; KevStatus reads it and ResetRefDataAsync deletes it.
    /// </summary>
    string KevPath => Path.Combine(_resources.AppDataDirectory, CisaKevData.FileName);

    [RelayCommand]
    Task UpdateCweAsync() => ImportAsync("Select MITRE's CWE XML (or its .zip)", [".xml", ".zip"],
        path => CweData.ImportAsync(_resources, path), null);

    /// <summary>
    /// CCI mapping and CCI list imports send CciChangedMessage after success, so listeners reload.
    /// CWE and KEV imports pass null and send nothing.
    /// </summary>
    [RelayCommand]
    Task UpdateCweCciAsync() => ImportAsync("Select the CWE to CCI mapping JSON", [".json"],
        path => CciData.ImportMappingAsync(_resources, path), () => WeakReferenceMessenger.Default.Send(new CciChangedMessage()));

    [RelayCommand]
    Task UpdateCciListAsync() => ImportAsync("Select DISA's CCI List XML", [".xml"],
        path => CciData.ImportCciListAsync(_resources, path), () => WeakReferenceMessenger.Default.Send(new CciChangedMessage()));

    [RelayCommand]
    Task UpdateKevAsync() => ImportAsync("Select CISA's known_exploited_vulnerabilities.json", [".json"],
        path => CisaKevData.ImportAsync(_resources, path), null);

    /// <summary>
    /// The .gz extension allows the compressed score file alongside the plain CSV.
    /// </summary>
    [RelayCommand]
    Task UpdateEpssAsync() => ImportAsync("Select FIRST's EPSS scores (.csv or .csv.gz)", [".csv", ".gz"],
        path => EpssData.ImportAsync(_resources, path), () => WeakReferenceMessenger.Default.Send(new EpssChangedMessage()));

    /// <summary>
    /// A cancelled picker returns early and leaves the note as it was. Any exception from the
    /// import becomes the note, and the change callback is then skipped.
    /// </summary>
    async Task ImportAsync(string title, string[] extensions, Func<string, Task> import, Action? changed)
    {
        var path = await _files.PickReferenceDataFileAsync(title, extensions);
        if (string.IsNullOrEmpty(path)) return;
        try
        {
            await import(path);
            RefDataNote = $"Updated from {Path.GetFileName(path)}.";
            changed?.Invoke();
        }
        catch (Exception ex)
        {
            RefDataNote = $"{Path.GetFileName(path)} was not imported: {ex.Message}";
        }
        // Runs after both success and failure, so the status lines show whatever data is now
        // loaded.
        ReloadFromSettings();
    }

    /// <summary>Removes the imported reference data, so the copies packaged with the program apply.</summary>
    [RelayCommand]
    async Task ResetRefDataAsync()
    {
        // Deletes all five imported override files; File.Delete does not throw when a file was
        // never imported.
        foreach (var path in new[] { CciData.ListOverridePath(_resources), CciData.MapOverridePath(_resources),
                     CweData.OverridePath(_resources), EpssData.OverridePath(_resources), KevPath })
            File.Delete(path);
        // Reloads the four data sets together; with the overrides gone, they fall back to the
        // packaged copies.
        await Task.WhenAll(CciData.LoadAsync(_resources), EpssData.LoadAsync(_resources),
            CweData.LoadAsync(_resources), CisaKevData.LoadAsync(_resources));
        // Both messages are sent every time, since a reset can change CCI and EPSS data at once.
        WeakReferenceMessenger.Default.Send(new CciChangedMessage());
        WeakReferenceMessenger.Default.Send(new EpssChangedMessage());
        RefDataNote = "Imported reference data removed.";
        ReloadFromSettings();
    }

    [RelayCommand]
    async Task BrowseExportLocationAsync()
    {
        // A cancelled folder picker leaves the location alone. A chosen folder goes through the
        // property setter, so it is saved and the change is raised.
        var folder = await _files.PickFolderAsync();
        if (!string.IsNullOrEmpty(folder)) DefaultExportLocation = folder;
    }
}
