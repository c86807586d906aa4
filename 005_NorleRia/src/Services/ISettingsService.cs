using NorleRia.Helpers;

namespace NorleRia.Services;

/// <summary>
/// Process-wide user preferences. Persisted via Microsoft.Maui.Storage.Preferences.
/// Adding a new setting means: add a property here, declare a default in the impl,
/// and bind it to whatever Settings page / runtime consumer reads it (replacing the
/// v1 findingsView.xaml.cs module statics).
/// </summary>
public interface ISettingsService
{
    /// <summary>
    /// Selects DoD severity over the Nessus value when a severity is shown.
    /// </summary>
    bool UseDodSeverity { get; set; }

    // --- Severity logic ---
    bool SeverityCvssOverridesNessus { get; set; }
    /// <summary>
    /// Folds Very High findings into the High bucket when set.
    /// </summary>
    bool SeverityTreatVeryHighAsHigh { get; set; }
    SeverityStigUsage StigUsage { get; set; }
    bool SeverityUseCatLabels { get; set; }

    // --- Aggregation ---
    /// <summary>Require every port to be listening on the host for a grouped finding to count (vs. any one port).</summary>
    bool RequireAllPorts { get; set; }

    // --- Host Hygiene (pre-change E.14) ---
    bool MaxScanAgeEnabled { get; set; }
    /// <summary>
    /// Age limit in days, used only when MaxScanAgeEnabled is true.
    /// </summary>
    int MaxScanAgeDays { get; set; }
    bool MaxScanPluginGapEnabled { get; set; }
    /// <summary>
    /// Day gap used only when MaxScanPluginGapEnabled is true.
    /// </summary>
    int MaxScanPluginGapDays { get; set; }
    bool RequireCredentialed { get; set; }
    bool RequireGoodStatus { get; set; }
    bool RequirePluginAttributes { get; set; }

    // --- POA&M aging (pre-change E.18.8b) ---
    bool PoamAgingEnabled { get; set; }
    /// <summary>
    /// Per-severity aging thresholds in days, read only when PoamAgingEnabled is true.
    /// </summary>
    int PoamAgingVeryHighDays { get; set; }
    int PoamAgingHighDays { get; set; }
    int PoamAgingModerateDays { get; set; }
    int PoamAgingLowDays { get; set; }
    /// <summary>
    /// Counts POA&amp;M age from the First Identified date instead of another start date.
    /// </summary>
    bool PoamAgingFromFirstIdentified { get; set; }
    int FindingHistoryGraceDays { get; set; }
    // --- POA&M eMASS milestone change warning (pre-change E.18.9d) ---
    bool PoamMilestoneWarningEnabled { get; set; }
    /// <summary>
    /// Day window used only when PoamMilestoneWarningEnabled is true.
    /// </summary>
    int PoamMilestoneWarningDays { get; set; }

    // --- POA&M per-field "required for export" (pre-change E.18) ---
    /// <summary>True if the field keyed by its ExcelImport.PoamFieldKeys key is required for export.</summary>
    bool GetPoamFieldRequired(string key);
    /// <summary>
    /// Keys are the ExcelImport.PoamFieldKeys values; any other string is stored as its own
    /// separate entry.
    /// </summary>
    void SetPoamFieldRequired(string key, bool value);

    // --- POA&M auto-correct: origin/classification corrections the correction engine proposes (E.18) ---
    bool GetPoamCorrectionRule(string key);
    /// <summary>
    /// Enables or disables a single correction the engine may propose, identified by key.
    /// </summary>
    void SetPoamCorrectionRule(string key, bool value);

    // --- POA&M auto-correct: within-batch host matching rules (E.18) ---
    bool GetHostMatchRule(string key, bool fallback);
    /// <summary>
    /// The getter takes a fallback, so a rule that was never set reads the caller's default rather
    /// than a fixed one.
    /// </summary>
    void SetHostMatchRule(string key, bool value);

    // --- POA&M auto-correct: per-raw-severity Risk assessment defaults (E.18) ---
    /// <summary>Returns (Severity, Relevance, Impact) for a given raw severity, empty string when unset.</summary>
    (string Severity, string Relevance, string Impact) GetRiskSeed(string rawSeverity);
    /// <summary>
    /// Stores the triple per raw severity; GetRiskSeed returns empty strings for any part that was
    /// never set.
    /// </summary>
    void SetRiskSeed(string rawSeverity, string severity, string relevance, string impact);

    // --- POA&M risk rule switches and rule values (Options, POA&M Rules) ---
    bool GetPoamRiskRule(string key);
    void SetPoamRiskRule(string key, bool value);
    /// <summary>A POA&amp;M rule value as stored; empty means its default.</summary>
    string GetPoamRuleValue(string key);
    void SetPoamRuleValue(string key, string value);

    // --- Display ---
    string GroupSeparatorCharacter { get; set; }
    /// <summary>
    /// Adds a line break after the separator character when joining grouped values.
    /// </summary>
    bool GroupSeparatorAddReturn { get; set; }
    /// <summary>
    /// Changes the ordering used when aggregating so hosts come first.
    /// </summary>
    bool AggregateHostsFirst { get; set; }

    // --- Exports ---
    string DefaultExportLocation { get; set; }

    // --- Diagnostics ---
    bool ShowDebugInformation { get; set; }
    /// <summary>
    /// Base address used to build eMASS links.
    /// </summary>
    string EmassBaseUrl { get; set; }
    bool FillHostnamesFromBaseline { get; set; }
    bool FillHostDescriptionsFromBaseline { get; set; }
    bool ShortenFqdnHostnames { get; set; }
    /// <summary>
    /// Records that the FQDN hostname notice was dismissed so it is not shown again.
    /// </summary>
    bool FqdnHostnameNoticeDismissed { get; set; }
    /// <summary>How the left navigation shows the section/page names: "collapsed"
    /// (names hidden, rail only), "rail" (all visible, narrow), or "expanded".</summary>
    string NavDisplayMode { get; set; }
    /// <summary>
    /// Stores whether the EULA has been accepted.
    /// </summary>
    bool EulaAccepted { get; set; }
    /// <summary>Dashboard trend counts Low/Moderate/High/VeryHigh by unique Plugin ID
    /// (true, the NESSviewer v1 default — see ARCHITECTURE.md E.18.1) or by unique
    /// plugin-per-host (false).</summary>
    bool DashboardCountByUniquePlugin { get; set; }
    /// <summary>JSON-encoded list of {Name, Content} for every Analyze tab the user has
    /// open, in tab order. Replaces the previous Saved-Analyzes list (change D.1).</summary>
    string AnalyzeTabsJson { get; set; }
    /// <summary>JSON-encoded list of in-progress coverage checks (answers + supporting
    /// file paths, not their contents) so the sequence survives navigation (change E.3).</summary>
    string CoverageChecksJson { get; set; }

    // --- Per-list Files > Load on Startup (change A.10) ---
    /// <summary>Recently-picked files for a list ("Scan Files", "Reference Data", ...),
    /// most-recent first, capped at <see cref="RecentFilesService.MaxPerList"/>.</summary>
    IReadOnlyList<string> GetRecentFiles(string key);
    /// <summary>Moves <paramref name="path"/> to the front of the list's recent-file
    /// list, trimming to the cap. No-op for an empty path.</summary>
    void AddRecentFile(string key, string path);
    /// <summary>
    /// Recent-file lists are keyed per list, so the same path can sit in several lists
    /// independently.
    /// </summary>
    void RemoveRecentFile(string key, string path);
    void ClearRecentFiles(string key);
    bool GetLoadOnStartup(string key);
    /// <summary>
    /// Stored per list key, next to that list's recent files.
    /// </summary>
    void SetLoadOnStartup(string key, bool value);
    /// <summary>True to restore open report views (FindingsView / BaseLineVuln /
    /// Catalog / Eye) on the next launch; false to start each one fresh (change J.3).</summary>
    bool RestoreSessionOnStartup { get; set; }
    /// <summary>True to show the guided-tour banner on each view (change J.7).
    /// False hides it everywhere, so a user already fluent in NESSviewer isn't
    /// burdened with it; the Tours page stays the way back.</summary>
    bool ShowGuidedTours { get; set; }
    /// <summary>True to fold the optional EPSS CSV into each loaded batch — exploit
    /// probability plus the Nessus plugins Tenable has published no score for
    /// (change B.3).</summary>
    bool UseEpss { get; set; }
    /// <summary>True to fold the optional CWE↔CCI CSV into each loaded batch — the
    /// CCIs behind every finding's CWEs (change C.3). Used to be an implicit side
    /// effect of the CCI dictionary being loaded; it's its own switch now.</summary>
    bool UseCweCci { get; set; }
    /// <summary>The remembered file lists — the selections behind Scan Files,
    /// Reference Data, Diff Scans, and the Eye list (change B.10). Paths are kept
    /// even when missing from disk, so the Files page can say "no longer on disk".</summary>
    IReadOnlyList<string> GetSessionFiles(string key);
    /// <summary>
    /// Replaces the whole stored list for the key rather than merging, and keeps paths even when
    /// the file is missing.
    /// </summary>
    void SetSessionFiles(string key, IEnumerable<string> paths);

    // --- Per findings table Baseline toggle (change A.12) ---
    /// <summary>Whether the findings grid shows baseline Status/Note cells for a
    /// list ("Findings View", "System View", ... "true psave"). Re-reads on import.</summary>
    bool GetUseBaseline(string listKey);
    /// <summary>
    /// Stored per list key, so each findings table can show or hide baseline cells on its own.
    /// </summary>
    void SetUseBaseline(string listKey, bool value);

    // --- "Open details on click" per page (pre-change E.1) ---
    /// <summary>Whether clicking a row on the named page should open its detail pane.
    /// Default false (rows are selectable but nothing opens — Tier 3 displays render every field inline without a drilldown).</summary>
    bool GetOpenDetailsOnClick(string pageKey);
    /// <summary>
    /// Reads false for any page that was never set.
    /// </summary>
    void SetOpenDetailsOnClick(string pageKey, bool value);

    // --- Vulnerability-row detail-pane customization ---
    /// <summary>True if a detail-pane field should show on the named tab. Unset reads true
    /// (everything visible by default). Used by Findings View and Finding History —
    /// keys are <c>"Findings"</c> / <c>"Finding History"</c>, field keys are the
    /// <see cref="Models.FindingField.Key"/> values from the batch.</summary>
    bool GetDrawerFieldVisible(string tabKey, string fieldName);
    /// <summary>
    /// Fields that were never set read as visible, so only the hidden fields need to be stored.
    /// </summary>
    void SetDrawerFieldVisible(string tabKey, string fieldName, bool visible);

    /// <summary>
    /// Pushes the stored settings onto whatever runtime consumers read them; call it after changing
    /// values that must take effect at once.
    /// </summary>
    void ApplyToRuntime();
}
