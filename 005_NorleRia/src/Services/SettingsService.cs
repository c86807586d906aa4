using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Helpers;
using NorleRia.Messages;
using System.Text.Json;

namespace NorleRia.Services;

/// <summary>
/// Persists user options through IPreferencesStore, so every set is applied
/// immediately with no explicit save. Option changes are mirrored onto the
/// runtime UserSettings and broadcast through the messenger so views can refresh.
/// </summary>
public class SettingsService : ISettingsService
{
    private readonly UserSettings _runtime;
    private readonly IPreferencesStore _prefs;
    private readonly ISettingsKitSync _kits;
    /// <summary>
    /// This is the cap that AddRecentFile enforces for each recent list. Lists longer than this
    /// that are already stored are trimmed on the next add.
    /// </summary>
    private const int MaxRecent = 10;

    public SettingsService(UserSettings runtime, IPreferencesStore prefs, ISettingsKitSync kits)
    {
        _runtime = runtime;
        _prefs = prefs;
        _kits = kits;
        // The fields above must be assigned first, because ApplyToRuntime reads the store through
        // the property getters and writes into _runtime and _kits. After construction, the runtime
        // settings and kits match what is persisted. No change messages are sent here.
        ApplyToRuntime();
    }

    /// <summary>Broadcasts that a severity option changed.</summary>
    private static void NotifySeverityChanged() =>
        WeakReferenceMessenger.Default.Send(new SeverityOptionsChangedMessage());

    /// <summary>Broadcasts that a business-rules option changed.</summary>
    private static void NotifyBusinessRulesChanged() =>
        WeakReferenceMessenger.Default.Send(new BusinessRulesChangedMessage());

    // --- Business Rule Assessment -------------------------------------------

    public bool RequireAllPorts
    {
        get => _prefs.Get(Keys.RuleRequireAllPorts, false);
        // The business-rule setters write, mirror to _runtime and broadcast on every set, even
        // when the value is unchanged. Every assignment from a bound control therefore sends one
        // BusinessRulesChangedMessage.
        set { _prefs.Set(Keys.RuleRequireAllPorts, value); _runtime.RequireAllPorts = value; NotifyBusinessRulesChanged(); }
    }

    public bool MaxScanAgeEnabled
    {
        get => _prefs.Get(Keys.RuleScanAgeEnabled, false);
        set { _prefs.Set(Keys.RuleScanAgeEnabled, value); _runtime.MaxScanAgeEnabled = value; NotifyBusinessRulesChanged(); }
    }

    public int MaxScanAgeDays
    {
        get => _prefs.Get(Keys.RuleScanAgeDays, 90);
        set { _prefs.Set(Keys.RuleScanAgeDays, value); _runtime.MaxScanAgeDays = value; NotifyBusinessRulesChanged(); }
    }

    public bool MaxScanPluginGapEnabled
    {
        get => _prefs.Get(Keys.RuleScanPluginGapEnabled, false);
        set { _prefs.Set(Keys.RuleScanPluginGapEnabled, value); _runtime.MaxScanPluginGapEnabled = value; NotifyBusinessRulesChanged(); }
    }

    public int MaxScanPluginGapDays
    {
        get => _prefs.Get(Keys.RuleScanPluginGapDays, 5);
        set { _prefs.Set(Keys.RuleScanPluginGapDays, value); _runtime.MaxScanPluginGapDays = value; NotifyBusinessRulesChanged(); }
    }

    public bool RequireCredentialed
    {
        get => _prefs.Get(Keys.RuleRequireCredentialed, true);
        set { _prefs.Set(Keys.RuleRequireCredentialed, value); _runtime.RequireCredentialed = value; NotifyBusinessRulesChanged(); }
    }

    public bool RequireGoodStatus
    {
        get => _prefs.Get(Keys.RuleRequireGoodStatus, true);
        set { _prefs.Set(Keys.RuleRequireGoodStatus, value); _runtime.RequireGoodStatus = value; NotifyBusinessRulesChanged(); }
    }

    public bool RequirePluginAttributes
    {
        get => _prefs.Get(Keys.RuleRequirePluginAttributes, true);
        set { _prefs.Set(Keys.RuleRequirePluginAttributes, value); _runtime.RequirePluginAttributes = value; NotifyBusinessRulesChanged(); }
    }

    // --- POA&M Aging ---------------------------------------------------------

    public bool PoamAgingEnabled
    {
        get => _prefs.Get(Keys.RulePoamAgingEnabled, true);
        set { _prefs.Set(Keys.RulePoamAgingEnabled, value); _runtime.PoamAgingEnabled = value; NotifyBusinessRulesChanged(); }
    }

    public int PoamAgingVeryHighDays
    {
        get => _prefs.Get(Keys.RulePoamAgingVeryHigh, 30);
        set { _prefs.Set(Keys.RulePoamAgingVeryHigh, value); _runtime.PoamAgingVeryHighDays = value; NotifyBusinessRulesChanged(); }
    }

    public int PoamAgingHighDays
    {
        get => _prefs.Get(Keys.RulePoamAgingHigh, 30);
        set { _prefs.Set(Keys.RulePoamAgingHigh, value); _runtime.PoamAgingHighDays = value; NotifyBusinessRulesChanged(); }
    }

    public int PoamAgingModerateDays
    {
        get => _prefs.Get(Keys.RulePoamAgingModerate, 30);
        set { _prefs.Set(Keys.RulePoamAgingModerate, value); _runtime.PoamAgingModerateDays = value; NotifyBusinessRulesChanged(); }
    }

    public int PoamAgingLowDays
    {
        get => _prefs.Get(Keys.RulePoamAgingLow, 30);
        set { _prefs.Set(Keys.RulePoamAgingLow, value); _runtime.PoamAgingLowDays = value; NotifyBusinessRulesChanged(); }
    }

    public bool PoamAgingFromFirstIdentified
    {
        get => _prefs.Get(Keys.RulePoamAgingFromFirstIdentified, false);
        set { _prefs.Set(Keys.RulePoamAgingFromFirstIdentified, value); _runtime.PoamAgingFromFirstIdentified = value; NotifyBusinessRulesChanged(); }
    }

    // --- Prior Findings settings ---------------------------------------------
    public int FindingHistoryGraceDays
    {
        get => _prefs.Get(Keys.FindingHistoryGraceDays, 30);
        set
        {
            // Negative values are stored as 0. This option is not mirrored onto _runtime or
            // re-applied in ApplyToRuntime, and it sends its own message instead of
            // BusinessRulesChangedMessage.
            _prefs.Set(Keys.FindingHistoryGraceDays, Math.Max(0, value));
            WeakReferenceMessenger.Default.Send(new FindingHistoryOptionsChangedMessage());
        }
    }

    // --- POA&M Milestone reminder -------------------------------------------

    /// <summary>"Apply Milestone Date warning" -- default ON.</summary>
    public bool PoamMilestoneWarningEnabled
    {
        get => _prefs.Get(Keys.RulePoamMilestoneEnabled, true);
        set
        {
            _prefs.Set(Keys.RulePoamMilestoneEnabled, value);
            // The kit always receives the enabled flag and the day count as a pair. This setter
            // reads the stored day count, and the days setter below reads the stored flag.
            _kits.ApplyPoamMilestone(value, PoamMilestoneWarningDays);
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamMilestoneWarningDays
    {
        // The default day count comes from the kit, not from a constant here. Until a value is
        // stored, the value shown follows the kit's default.
        get => _prefs.Get(Keys.RulePoamMilestoneDays, _kits.DefaultPoamMilestoneWarningDays);
        set
        {
            _prefs.Set(Keys.RulePoamMilestoneDays, value);
            _kits.ApplyPoamMilestone(PoamMilestoneWarningEnabled, value);
            NotifyBusinessRulesChanged();
        }
    }

    // --- Severity classification ---------------------------------------------

    /// <summary>
    /// Setters update both the store and the runtime settings, so the running
    /// app classifies with the new value immediately.
    /// </summary>
    public bool UseDodSeverity
    {
        get => _prefs.Get(Keys.UseDodSeverity, false);
        set
        {
            _prefs.Set(Keys.UseDodSeverity, value);
            _runtime.UseDodSeverity = value;
            NotifySeverityChanged();
        }
    }

    public bool SeverityCvssOverridesNessus
    {
        get => _prefs.Get(Keys.SeverityCvssOverrides, false);
        // Unlike the business-rule setters, the severity setters return early when the value is
        // unchanged. Setting the same value again writes nothing and sends no
        // SeverityOptionsChangedMessage. The comparison uses the getter, so it tests against the
        // stored value, not against _runtime.
        set { if (value == SeverityCvssOverridesNessus) return; _prefs.Set(Keys.SeverityCvssOverrides, value); _runtime.SeverityCvssOverridesNessus = value; NotifySeverityChanged(); }
    }

    public bool SeverityTreatVeryHighAsHigh
    {
        get => _prefs.Get(Keys.SeverityVeryHighAsHigh, false);
        set { if (value == SeverityTreatVeryHighAsHigh) return; _prefs.Set(Keys.SeverityVeryHighAsHigh, value); _runtime.SeverityTreatVeryHighAsHigh = value; NotifySeverityChanged(); }
    }

    public SeverityStigUsage StigUsage
    {
        // The enum is stored as its int value, and the cast does not check range. Renumbering
        // SeverityStigUsage would change the meaning of values already stored.
        get => (SeverityStigUsage)_prefs.Get(Keys.SeverityStigUsage, (int)SeverityStigUsage.SupportStig);
        set { if (value == StigUsage) return; _prefs.Set(Keys.SeverityStigUsage, (int)value); _runtime.StigUsage = value; NotifySeverityChanged(); }
    }

    public bool SeverityUseCatLabels
    {
        get => _prefs.Get(Keys.SeverityUseCat, false);
        set { if (value == SeverityUseCatLabels) return; _prefs.Set(Keys.SeverityUseCat, value); _runtime.SeverityUseCatLabels = value; NotifySeverityChanged(); }
    }

    // --- Plugin separators ---------------------------------------------------

    /// <summary>
    /// Separator used between grouped values in plugin text (default ", ").
    /// </summary>
    public string GroupSeparatorCharacter
    {
        get => _prefs.Get(Keys.GroupSeparator, ", ");
        set
        {
            // Empty/null falls back to the default ", ".
            var next = string.IsNullOrEmpty(value) ? ", " : value;
            _prefs.Set(Keys.GroupSeparator, next);
            _runtime.GroupSeparatorCharacter = next;
        }
    }

    public bool GroupSeparatorAddReturn
    {
        get => _prefs.Get(Keys.GroupSeparatorAddReturn, false);
        set { _prefs.Set(Keys.GroupSeparatorAddReturn, value); _runtime.GroupSeparatorAddReturn = value; }
    }

    // --- Export / debug --------------------------------------------------------

    /// <summary>Default export folder; falls back to the user's Documents folder.</summary>
    public string DefaultExportLocation
    {
        // The Documents path is the default only while nothing is stored. Setting null stores an
        // empty string, and the getter then returns that empty string.
        get => _prefs.Get(Keys.DefaultExportLocation, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        set => _prefs.Set(Keys.DefaultExportLocation, value ?? string.Empty);
    }

    public bool ShowDebugInformation
    {
        get => _prefs.Get(Keys.ShowDebugInformation, false);
        set => _prefs.Set(Keys.ShowDebugInformation, value);
    }

    // --- EMASS base url ------------------------------------------------------
    public string EmassBaseUrl
    {
        // No shipped default: an empty url means the lookup is off.
        get => _prefs.Get(Keys.EmassBaseUrl, string.Empty);
        set
        {
            // The URL is stored trimmed, and null becomes empty. A whitespace-only input therefore
            // ends up as an empty URL.
            var trimmed = value?.Trim() ?? string.Empty;
            _prefs.Set(Keys.EmassBaseUrl, trimmed);
            _runtime.EmassBaseUrl = trimmed;
        }
    }

    // --- Guided tours ------------------------------------------------------------

    /// <summary>
    /// Master switch for the guided tours. ON by default.
    /// </summary>
    public bool ShowGuidedTours
    {
        get => _prefs.Get(Keys.ShowGuidedTours, true);
        set
        {
            _prefs.Set(Keys.ShowGuidedTours, value);
            WeakReferenceMessenger.Default.Send(new GuidedToursOptionChangedMessage());
        }
    }

    /// <summary>
    /// Display EPSS Vulnerability Scores (default ON).
    /// </summary>
    public bool UseEpss
    {
        get => _prefs.Get(Keys.UseEpss, true);
        // The static EpssData.Enabled flag changes along with the stored value, so code that
        // checks EpssData sees the change before the message arrives.
        set { _prefs.Set(Keys.UseEpss, value); EpssData.Enabled = value; WeakReferenceMessenger.Default.Send(new EpssChangedMessage()); }
    }

    /// <summary>CWE &amp; CCI Lookup (default ON).</summary>
    public bool UseCweCci
    {
        get => _prefs.Get(Keys.UseCweCci, true);
        // The static CciData.Enabled flag changes along with the stored value, before
        // CciChangedMessage is sent.
        set { _prefs.Set(Keys.UseCweCci, value); CciData.Enabled = value; WeakReferenceMessenger.Default.Send(new CciChangedMessage()); }
    }

    /// <summary>Default CCI seed for unspecified No-Patch rows (default CCI-000366).</summary>
    public string DefaultCciNoPatchDate
    {
        // The stored text is normalized on every read. If it normalizes to nothing, the built-in
        // default is returned, so callers never get null.
        get => DefaultCcis.NormalizeList(_prefs.Get(Keys.DefaultCciNoPatchDate, "CCI-000366")) ?? "CCI-000366";
        set => SetDefaultCci(Keys.DefaultCciNoPatchDate, value, v => DefaultCcis.NoPatchDate = v);
    }

    /// <summary>Default CCI seed for unspecified Patch (Published) rows (default CCI-001227, CCI-002605).</summary>
    public string DefaultCciPatchDate
    {
        get => DefaultCcis.NormalizeList(_prefs.Get(Keys.DefaultCciPatchDate, "CCI-001227, CCI-002605")) ?? "CCI-001227, CCI-002605";
        set => SetDefaultCci(Keys.DefaultCciPatchDate, value, v => DefaultCcis.PatchDate = v);
    }

    /// <summary>Default CCI seed for unspecified Unsupported-date rows (default CCI-003376).</summary>
    public string DefaultCciUnsupported
    {
        get => DefaultCcis.NormalizeList(_prefs.Get(Keys.DefaultCciUnsupported, "CCI-003376")) ?? "CCI-003376";
        set => SetDefaultCci(Keys.DefaultCciUnsupported, value, v => DefaultCcis.Unsupported = v);
    }

    /// <summary>
    /// A value that normalizes to nothing is ignored (the stored value is left unchanged).
    /// </summary>
    private void SetDefaultCci(string key, string value, Action<string> apply)
    {
        // A value that normalizes to null, such as one with no usable CCI, leaves the previous
        // setting in place. In that case no message is sent.
        var normalized = DefaultCcis.NormalizeList(value);
        if (normalized is null) return;

        _prefs.Set(key, normalized);
        apply(normalized);
        WeakReferenceMessenger.Default.Send(new DefaultCcisChangedMessage());
    }

    // --- Hostname fill options -------------------------------------------------

    /// <summary>
    /// Fill hostnames from the baseline.
    /// </summary>
    public bool FillHostnamesFromBaseline
    {
        get => _prefs.Get(Keys.FillHostnamesFromBaseline, false);
        // The four hostname options all share HostnameFillOptionChangedMessage, so a listener
        // cannot tell which option changed.
        set { _prefs.Set(Keys.FillHostnamesFromBaseline, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    /// <summary>
    /// Fill host descriptions from the baseline.
    /// </summary>
    public bool FillHostDescriptionsFromBaseline
    {
        get => _prefs.Get(Keys.FillHostDescriptionsFromBaseline, false);
        set { _prefs.Set(Keys.FillHostDescriptionsFromBaseline, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    /// <summary>Whether the FQDN hostname notice has been dismissed.</summary>
    public bool FqdnHostnameNoticeDismissed
    {
        get => _prefs.Get(Keys.FqdnHostnameNoticeDismissed, false);
        // Dismissing the notice sends the same message as the hostname fill options, so listeners
        // re-run hostname fill here as well.
        set { _prefs.Set(Keys.FqdnHostnameNoticeDismissed, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    /// <summary>
    /// Shorten FQDNs down to the short host portion.
    /// </summary>
    public bool ShortenFqdnHostnames
    {
        get => _prefs.Get(Keys.ShortenFqdnHostnames, false);
        set { _prefs.Set(Keys.ShortenFqdnHostnames, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    // --- Window layout -----------------------------------------------------------
    public string NavDisplayMode
    {
        get => _prefs.Get(Keys.NavDisplayMode, "Minimal");
        // Null falls back to "Minimal", the same value as the getter's default.
        set => _prefs.Set(Keys.NavDisplayMode, value ?? "Minimal");
    }

    // --- EULA / onboarding -------------------------------------------------------

    public bool EulaAccepted
    {
        get => _prefs.Get(Keys.EulaAccepted, false);
        set => _prefs.Set(Keys.EulaAccepted, value);
    }

    // --- Dashboard (high-risk counting mode) --------------------------------
    public bool DashboardCountByUniquePlugin
    {
        // Default = count occurrences.
        get => _prefs.Get(Keys.DashboardCountMode, false);
        set => _prefs.Set(Keys.DashboardCountMode, value);
    }

    // --- Analyze layout (Scope & Plan tab roster + Review coverage checks) ---

    /// <summary>
    /// The Scope &amp; Plan tab roster JSON.
    /// Empty string = no saved layout (built-in defaults apply).
    /// </summary>
    public string AnalyzeTabsJson
    {
        get => _prefs.Get(Keys.AnalyzeTabs, string.Empty);
        // Null becomes empty, which reads back as "no saved layout".
        set => _prefs.Set(Keys.AnalyzeTabs, value ?? string.Empty);
    }

    /// <summary>The Review tab's coverage-check descriptors JSON (same persistence scheme as AnalyzeTabsJson).</summary>
    public string CoverageChecksJson
    {
        get => _prefs.Get(Keys.CoverageChecks, string.Empty);
        set => _prefs.Set(Keys.CoverageChecks, value ?? string.Empty);
    }

    /// <summary>
    /// Re-publishes every persisted option into <see cref="UserSettings"/> and
    /// the settings kits.
    /// </summary>
    public void ApplyToRuntime()
    {
        // This method only pushes values and sends no messages, so a caller that needs open views
        // refreshed must broadcast separately. It reads every option through its getter, so an
        // option that was never stored is pushed with its default.
        _runtime.UseDodSeverity = UseDodSeverity;
        _runtime.SeverityCvssOverridesNessus = SeverityCvssOverridesNessus;
        _runtime.SeverityTreatVeryHighAsHigh = SeverityTreatVeryHighAsHigh;
        _runtime.StigUsage = StigUsage;
        _runtime.SeverityUseCatLabels = SeverityUseCatLabels;

        _runtime.RequireAllPorts = RequireAllPorts;
        _runtime.MaxScanAgeEnabled = MaxScanAgeEnabled;
        _runtime.MaxScanAgeDays = MaxScanAgeDays;
        _runtime.MaxScanPluginGapEnabled = MaxScanPluginGapEnabled;
        _runtime.MaxScanPluginGapDays = MaxScanPluginGapDays;
        _runtime.RequireCredentialed = RequireCredentialed;
        _runtime.RequireGoodStatus = RequireGoodStatus;
        _runtime.RequirePluginAttributes = RequirePluginAttributes;
        _runtime.PoamAgingEnabled = PoamAgingEnabled;
        _runtime.PoamAgingVeryHighDays = PoamAgingVeryHighDays;
        _runtime.PoamAgingHighDays = PoamAgingHighDays;
        _runtime.PoamAgingModerateDays = PoamAgingModerateDays;
        _runtime.PoamAgingLowDays = PoamAgingLowDays;
        _runtime.PoamAgingFromFirstIdentified = PoamAgingFromFirstIdentified;
        _kits.ApplyPoamMilestone(PoamMilestoneWarningEnabled, PoamMilestoneWarningDays);
        ApplyPoamFieldRules();
        ApplyPoamCorrectionRules();
        ApplyHostMatchRules();
        // This can also delete stored data, because ApplyRiskSeeds removes any non-empty seed that
        // the kit rejects. A run at startup can therefore change the store.
        ApplyRiskSeeds();
        ApplyPoamRiskRules();
        ApplyPoamRuleValues();
        ApplyRiskMatrices();
        _runtime.AggregateHostsFirst = AggregateHostsFirst;
        _runtime.GroupSeparatorCharacter = GroupSeparatorCharacter;
        _runtime.GroupSeparatorAddReturn = GroupSeparatorAddReturn;
        _runtime.EmassBaseUrl = EmassBaseUrl;
    }

    // --- Lists / MRU ---------------------------------------------------------------

    public IReadOnlyList<string> GetRecentFiles(string key) =>
        ReadList("mru." + key).Where(p => File.Exists(p) || Directory.Exists(p)).ToList();

    /// <summary>
    /// Keeps an MRU list capped at <see cref="MaxRecent"/> entries, newest first.
    /// </summary>
    public void AddRecentFile(string key, string path)
    {
        // A null, empty or whitespace path is ignored and the stored list is left untouched.
        if (string.IsNullOrWhiteSpace(path)) return;
        var list = ReadList("mru." + key);
        // Matching ignores case, so a path that differs only in case moves to the front instead of
        // being added twice. For example, a full list of 10 gains a new path at index 0, grows to
        // 11 and is trimmed back to 10. Re-adding the path at index 4 keeps the count at 10.
        list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        list.Insert(0, path);
        if (list.Count > MaxRecent) list.RemoveRange(MaxRecent, list.Count - MaxRecent);
        WriteList("mru." + key, list);
    }

    /// <summary>Drops one entry from the recent list.</summary>
    public void RemoveRecentFile(string key, string path)
    {
        var list = ReadList("mru." + key);
        // The list is written back only when something was actually removed. An unknown or null
        // path leaves the store untouched.
        if (list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0)
            WriteList("mru." + key, list);
    }

    /// <summary>Drops the key's saved recents.</summary>
    public void ClearRecentFiles(string key) => _prefs.Remove("mru." + key);

    // --- Per-page on/off toggles ----------------------------------------------

    /// <summary>
    /// Per-page "show drawer automatically". Defaults to true.
    /// </summary>
    public bool GetOpenDetailsOnClick(string pageKey) =>
        _prefs.Get("drawerOnClick." + pageKey, true);

    public void SetOpenDetailsOnClick(string pageKey, bool value) =>
        _prefs.Set("drawerOnClick." + pageKey, value);

    /// <summary>
    /// Per-list load-on-startup toggle.
    /// </summary>
    public bool GetLoadOnStartup(string key) =>
        _prefs.Get("startup." + key, false);

    public void SetLoadOnStartup(string key, bool value) =>
        _prefs.Set("startup." + key, value);

    /// <summary>
    /// Session scope: restore the last-opened files when the app launches.
    /// Default off so a launch always starts clean.
    /// </summary>
    public bool RestoreSessionOnStartup
    {
        get => _prefs.Get(Keys.RestoreSessionOnStartup, false);
        set => _prefs.Set(Keys.RestoreSessionOnStartup, value);
    }

    // ---- POA&M export field rules ----

    /// <summary>True when the field must be populated for a row to export (default true).</summary>
    public bool GetPoamFieldRequired(string key) =>
        _prefs.Get("opt.rule.poamField." + key, true);

    public void SetPoamFieldRequired(string key, bool value)
    {
        _prefs.Set("opt.rule.poamField." + key, value);
        ApplyPoamFieldRules();
        NotifyBusinessRulesChanged();
    }

    /// <summary>
    /// The kit gets the getter as a delegate and looks up each field key itself. Any field it asks
    /// about that was never stored counts as required.
    /// </summary>
    private void ApplyPoamFieldRules() =>
        _kits.ApplyPoamFieldRules(GetPoamFieldRequired);

    /// <summary>Per-rule POA&amp;M correction switch (default ON).</summary>
    public bool GetPoamCorrectionRule(string key) =>
        _prefs.Get("opt.rule.poamCorrection." + key, true);

    public void SetPoamCorrectionRule(string key, bool value)
    {
        _prefs.Set("opt.rule.poamCorrection." + key, value);
        ApplyPoamCorrectionRules();
        NotifyBusinessRulesChanged();
    }

    /// <summary>Host-match rule flag.</summary>
    public bool GetHostMatchRule(string key, bool fallback) =>
        _prefs.Get("opt.rule.hostMatch." + key, fallback);

    public void SetHostMatchRule(string key, bool value)
    {
        _prefs.Set("opt.rule.hostMatch." + key, value);
        ApplyHostMatchRules();
        // host matching on/off changes hostname fill as well as the rules.
        WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage());
        NotifyBusinessRulesChanged();
    }

    /// <summary>Stored Raw Severity -> Severity/Relevance/Impact override; empty strings when none is stored.</summary>
    public (string Severity, string Relevance, string Impact) GetRiskSeed(string rawSeverity)
    {
        // The seed is stored as one string, "severity|relevance|impact". Anything other than
        // exactly three parts reads back as three empty strings. For example, "High|Low|Moderate"
        // gives three parts, but a part that contains '|' gives four, and the seed then counts as
        // unset.
        var stored = _prefs.Get("opt.rule.riskSeed." + rawSeverity, string.Empty).Split('|');
        return stored.Length == 3 ? (stored[0], stored[1], stored[2]) : (string.Empty, string.Empty, string.Empty);
    }

    public void SetRiskSeed(string rawSeverity, string severity, string relevance, string impact)
    {
        // Empty parts are allowed here and keep the three-part shape. For example, "" + "Low" + ""
        // is stored as "|Low|".
        _prefs.Set("opt.rule.riskSeed." + rawSeverity, $"{severity}|{relevance}|{impact}");
        ApplyRiskSeeds();
        NotifyBusinessRulesChanged();
    }

    private void ApplyRiskSeeds()
    {
        // Only severities listed by the kit are visited. A stored seed under any other raw
        // severity is never applied or removed. Slots with nothing stored are also passed to
        // TryApplyRiskSeed, with three empty strings.
        foreach (var raw in _kits.RiskSeedSeverities)
        {
            var (severity, relevance, impact) = GetRiskSeed(raw);
            // Apply the stored seed only when the kit accepts it; otherwise fall back to the default.
            if (!_kits.TryApplyRiskSeed(raw, severity, relevance, impact))
            {
                // A rejected non-empty entry is removed so it is not reapplied on every load.
                if (severity.Length > 0 || relevance.Length > 0 || impact.Length > 0)
                    _prefs.Remove("opt.rule.riskSeed." + raw);
                _kits.ApplyDefaultRiskSeed(raw);
            }
        }
    }

    /// <summary>Per-POA&amp;M Risk Matrix rule toggle (default ON).</summary>
    public bool GetPoamRiskRule(string key) =>
        _prefs.Get("opt.rule.poamRisk." + key, true);

    public void SetPoamRiskRule(string key, bool value)
    {
        _prefs.Set("opt.rule.poamRisk." + key, value);
        ApplyPoamRiskRules();
        NotifyBusinessRulesChanged();
    }

    /// <summary>Custom POA&amp;M Rule Value override; empty string means "use the bundled default".</summary>
    public string GetPoamRuleValue(string key) =>
        _prefs.Get("opt.rule.poamValue." + key, string.Empty);

    public void SetPoamRuleValue(string key, string value)
    {
        // Blank input deletes the key, so the getter returns empty and the bundled default applies
        // again. Any other value is stored trimmed.
        if (string.IsNullOrWhiteSpace(value)) _prefs.Remove("opt.rule.poamValue." + key);
        else _prefs.Set("opt.rule.poamValue." + key, value.Trim());
        ApplyPoamRuleValues();
        NotifyBusinessRulesChanged();
    }

    /// <summary>Stored custom Risk Matrix cells; empty means "use the bundled matrix".</summary>
    public string GetRiskMatrix(string name) =>
        _prefs.Get("opt.rule.riskMatrix." + name, string.Empty);

    public void SetRiskMatrix(string name, string cells)
    {
        // Unlike rule values, matrix cells are stored untrimmed. Only fully blank input removes
        // the key.
        if (string.IsNullOrWhiteSpace(cells)) _prefs.Remove("opt.rule.riskMatrix." + name);
        else _prefs.Set("opt.rule.riskMatrix." + name, cells);
        ApplyRiskMatrices();
        NotifyBusinessRulesChanged();
    }

    private void ApplyPoamRiskRules() =>
        _kits.ApplyPoamRiskRules(GetPoamRiskRule);

    private void ApplyPoamRuleValues() =>
        _kits.ApplyPoamRuleValues(GetPoamRuleValue);

    private void ApplyRiskMatrices() =>
        _kits.ApplyRiskMatrices(GetRiskMatrix);

    /// <summary>
    /// The kit supplies a fallback for each key when it asks, so each host-match rule keeps its own
    /// default until it is stored.
    /// </summary>
    private void ApplyHostMatchRules() =>
        _kits.ApplyHostMatchRules(GetHostMatchRule);

    private void ApplyPoamCorrectionRules() =>
        _kits.ApplyPoamCorrectionRules(GetPoamCorrectionRule);

    // --- Data shaping / view prefs (Settings dialog) -------------------------

    /// <summary>
    /// Host First switch; a change tells the vulnerabilities table to refresh.
    /// </summary>
    public bool AggregateHostsFirst
    {
        get => _prefs.Get(Keys.AggregateHostsFirst, false);
        set
        {
            _prefs.Set(Keys.AggregateHostsFirst, value);
            _runtime.AggregateHostsFirst = value;
            // The host-first setting is written, mirrored onto _runtime and broadcast even when
            // unchanged. The message names the "_dtVulns" table instead of sending
            // BusinessRulesChangedMessage.
            WeakReferenceMessenger.Default.Send(new TableUpdatedMessage("_dtVulns"));
        }
    }

    /// <summary>
    /// Session manifest: the file list saved for the session. Read on startup when
    /// <see cref="RestoreSessionOnStartup"/> is on.
    /// </summary>
    public IReadOnlyList<string> GetSessionFiles(string key) =>
        ReadList("session." + key);

    /// <summary>
    /// Unlike the recent lists, session files are stored exactly as given, in the given order. They
    /// are not deduplicated, capped or checked against the disk.
    /// </summary>
    public void SetSessionFiles(string key, IEnumerable<string> paths) =>
        WriteList("session." + key, paths.ToList());

    public bool GetUseBaseline(string listKey) =>
        _prefs.Get("useBaseline." + listKey, false);

    public void SetUseBaseline(string listKey, bool value) =>
        _prefs.Set("useBaseline." + listKey, value);

    // --- Drawer field visibility (per-tab) -----------------------------------

    /// <summary>
    /// Per-tab drawer field visibility. Default visible so a field that was
    /// never stored stays shown.
    /// </summary>
    public bool GetDrawerFieldVisible(string tabKey, string fieldName) =>
        _prefs.Get("drawer." + tabKey + "." + fieldName, true);

    /// <summary>
    /// The key joins the prefix, tab and field with dots. For example, tabKey "vulns" and fieldName
    /// "Cve" become "drawer.vulns.Cve".
    /// </summary>
    public void SetDrawerFieldVisible(string tabKey, string fieldName, bool visible) =>
        _prefs.Set("drawer." + tabKey + "." + fieldName, visible);

    // Lists are stored as JSON string arrays under one prefs key (Preferences has
    // no list type).
    private List<string> ReadList(string prefKey)
    {
        var json = _prefs.Get(prefKey, string.Empty);
        if (string.IsNullOrEmpty(json)) return new List<string>();
        // Malformed JSON, or JSON that is the literal null, reads as an empty list instead of
        // throwing. The next write then overwrites the bad value.
        try { return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>(); }
        catch { return new List<string>(); }
    }

    private void WriteList(string prefKey, List<string> list) =>
        _prefs.Set(prefKey, JsonSerializer.Serialize(list));

    /// <summary>
    /// The stored data is reached only through these strings. Changing one leaves values saved
    /// under the old key unreachable, and the getter then returns its default.
    /// </summary>
    private static class Keys
    {
        public const string UseDodSeverity = "opt.sev.useDod";
        public const string SeverityCvssOverrides = "opt.sev.cvssOverrides";
        public const string SeverityVeryHighAsHigh = "opt.sev.veryHighAsHigh";
        public const string SeverityStigUsage = "opt.sev.stigUsage";
        public const string SeverityUseCat = "opt.sev.useCatLabels";
        public const string RuleRequireAllPorts = "opt.rule.allPorts";
        public const string RuleScanAgeEnabled = "opt.rule.scanAge.enabled";
        public const string RuleScanAgeDays = "opt.rule.scanAge.days";
        public const string RuleScanPluginGapEnabled = "opt.rule.scanPluginGap.enabled";
        public const string RuleScanPluginGapDays = "opt.rule.scanPluginGap.days";
        public const string RuleRequireCredentialed = "opt.rule.credentialed";
        public const string RuleRequireGoodStatus = "opt.rule.goodStatus";
        public const string RuleRequirePluginAttributes = "opt.rule.pluginAttributes";
        public const string RulePoamAgingEnabled = "opt.rule.poamAging.enabled";
        public const string RulePoamAgingVeryHigh = "opt.rule.poamAging.veryHigh";
        public const string RulePoamAgingHigh = "opt.rule.poamAging.high";
        public const string RulePoamAgingModerate = "opt.rule.poamAging.moderate";
        public const string RulePoamAgingLow = "opt.rule.poamAging.low";
        public const string RulePoamAgingFromFirstIdentified = "opt.rule.poamAging.fromFirstIdentified";
        public const string FindingHistoryGraceDays = "opt.findingHistory.graceDays";
        // POA&M MILESTONE reminder (Business Rule Assessment) -- default ON.
        public const string RulePoamMilestoneEnabled = "opt.rule.poamMilestone.enabled";
        public const string RulePoamMilestoneDays = "opt.rule.poamMilestone.days";
        public const string GroupSeparator = "opt.groupSeparator";
        public const string AggregateHostsFirst = "opt.aggregateHostsFirst";
        public const string GroupSeparatorAddReturn = "opt.groupSeparatorAddReturn";
        public const string DefaultExportLocation = "opt.defaultExportLocation";
        public const string ShowDebugInformation = "opt.showDebugInformation";
        public const string NavDisplayMode = "opt.navDisplayMode";
        public const string EmassBaseUrl = "opt.emassBaseUrl";
        // Hostname fill options
        public const string FillHostnamesFromBaseline = "opt.fillHostnamesFromBaseline";
        public const string ShortenFqdnHostnames = "opt.shortenFqdnHostnames";
        public const string FqdnHostnameNoticeDismissed = "opt.fqdnHostnameNoticeDismissed";
        public const string FillHostDescriptionsFromBaseline = "opt.fillHostDescriptionsFromBaseline";
        // Session & guided tours
        public const string RestoreSessionOnStartup = "opt.restoreSessionOnStartup";
        public const string ShowGuidedTours = "opt.showGuidedTours";
        // Background data feeds: EPSS Vulnerability Score + CWE & CCI Lookup (both default ON)
        public const string UseEpss = "opt.useEpss";
        public const string UseCweCci = "opt.useCweCci";
        // Default-CCI seeds: fallback values for rows with no explicit CCI.
        public const string DefaultCciNoPatchDate = "opt.defaultCci.noPatchDate";
        public const string DefaultCciPatchDate = "opt.defaultCci.patchDate";
        public const string DefaultCciUnsupported = "opt.defaultCci.unsupported";
        // EULA / onboarding
        public const string EulaAccepted = "EulaAccepted_v1.1";
        public const string DashboardCountMode = "Dashboard_CountByUniquePlugin";
        // Analyze layout (Scope & Plan tab roster JSON / Review coverage-check descriptors JSON)
        public const string AnalyzeTabs = "analyze.tabs";
        public const string CoverageChecks = "analyze.coverageChecks";
    }
}
