/*
 * Stores the application's user options in a key-value preferences store, keeps a shared runtime
 * settings object and a rule-kit object in step with them, and announces changes through the
 * weak-reference messenger. Getters read the store on every access and supply per-option defaults,
 * so nothing is cached in this class. Most setters write the store first, then copy the value into
 * the runtime object or the kits, and only then send a payload-free message, so any receiver that
 * re-reads finds the new value. The construction-time apply pass reads every mirrored option
 * through its getter, which means defaults reach the runtime even for options never saved.
 * Recent-file and session lists are stored as JSON string arrays, and per-page, per-field and
 * per-severity options use keys built from a prefix plus the caller's key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Helpers;
using NorleRia.Messages;

namespace NorleRia.Services;

/// <summary>
/// Maps the application settings and recently-used-files lists
/// onto an <see cref="IPreferencesStore"/>.
///
/// Saved values are applied to the runtime state once at construction; every
/// mutation writes through to the store immediately, so changing an option
/// takes effect without any explicit save step.
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Shared in-memory settings that other code reads. This class only writes to it, from the
    /// setters and from ApplyToRuntime.
    /// </summary>
    private readonly UserSettings _runtime;
    private readonly IPreferencesStore _prefs;
    /// <summary>
    /// Receives the POA&amp;M milestone, field, correction, host-match and risk-seed settings.
    /// Those values are pushed here rather than copied into _runtime.
    /// </summary>
    private readonly ISettingsKitSync _kits;
    /// <summary>
    /// Upper bound on stored recent-file entries per list. AddRecentFile trims anything past this
    /// count.
    /// </summary>
    private const int MaxRecent = 10;

    public SettingsService(
        UserSettings runtime,
        IPreferencesStore prefs,
        ISettingsKitSync kits)
    {
        _runtime = runtime;
        _prefs = prefs;
        _kits = kits;
        // Runs after all three fields are assigned, because ApplyToRuntime reads through _prefs
        // and calls into _kits.
        ApplyToRuntime();
    }

    // Pref-key catalogue kept in one place so renaming a setting is a one-line
    // change.
    private static class Keys
    {
        /// <summary>
        /// Saved values are found by exact key. Changing any string here makes earlier saves
        /// unreachable, and the getters then fall back to their defaults.
        /// </summary>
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
        public const string RulePoamMilestoneEnabled = "opt.rule.poamMilestone.enabled";
        public const string RulePoamMilestoneDays = "opt.rule.poamMilestone.days";
        public const string GroupSeparator = "opt.groupSeparator";
        public const string AggregateHostsFirst = "opt.aggregateHostsFirst";
        public const string GroupSeparatorAddReturn = "opt.groupSeparatorAddReturn";
        public const string DefaultExportLocation = "opt.defaultExportLocation";
        public const string ShowDebugInformation = "opt.showDebugInformation";
        public const string NavDisplayMode = "opt.navDisplayMode";
        public const string EmassBaseUrl = "opt.emassBaseUrl";
        public const string FillHostnamesFromBaseline = "opt.fillHostnamesFromBaseline";
        public const string ShortenFqdnHostnames = "opt.shortenFqdnHostnames";
        public const string FqdnHostnameNoticeDismissed = "opt.fqdnHostnameNoticeDismissed";
        public const string FillHostDescriptionsFromBaseline =
            "opt.fillHostDescriptionsFromBaseline";
        public const string RestoreSessionOnStartup = "opt.restoreSessionOnStartup";
        public const string ShowGuidedTours = "opt.showGuidedTours";
        public const string UseEpss = "opt.useEpss";
        public const string UseCweCci = "opt.useCweCci";
        /// <summary>
        /// The last four keys use a different naming scheme from the opt. keys. They are still
        /// looked up by exact string, so they must stay unchanged.
        /// </summary>
        public const string EulaAccepted = "EulaAccepted_v1.1";
        public const string DashboardCountMode = "Dashboard_CountByUniquePlugin";
        public const string AnalyzeTabs = "analyze.tabs";
        public const string CoverageChecks = "analyze.coverageChecks";
    }

    /// <summary>
    /// The message carries no data. Receivers must read the new severity options back from this
    /// service or from the runtime object.
    /// </summary>
    private static void NotifySeverityChanged()
    {
        WeakReferenceMessenger.Default.Send(new SeverityOptionsChangedMessage());
    }

    private static void NotifyBusinessRulesChanged()
    {
        WeakReferenceMessenger.Default.Send(new BusinessRulesChangedMessage());
    }

    public bool RequireAllPorts
    {
        // No default is passed here, so an unset key gives whatever the store returns for a
        // missing bool.
        get => _prefs.Get<bool>(Keys.RuleRequireAllPorts); set
        {
            // The store is written first and the runtime second, and the message goes last. A
            // receiver reacting to the message therefore sees the new value in both places. This
            // setter sends the message even when the value has not changed.
            _prefs.Set(Keys.RuleRequireAllPorts, value);
            _runtime.RequireAllPorts = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool MaxScanAgeEnabled
    {
        get => _prefs.Get<bool>(Keys.RuleScanAgeEnabled); set
        {
            _prefs.Set(Keys.RuleScanAgeEnabled, value);
            _runtime.MaxScanAgeEnabled = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int MaxScanAgeDays
    {
        // A value of 90 days is used until the user saves one.
        get => _prefs.Get<int>(Keys.RuleScanAgeDays, 90); set
        {
            _prefs.Set(Keys.RuleScanAgeDays, value);
            _runtime.MaxScanAgeDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool MaxScanPluginGapEnabled
    {
        get => _prefs.Get<bool>(Keys.RuleScanPluginGapEnabled);
        set
        {
            _prefs.Set(Keys.RuleScanPluginGapEnabled, value);
            _runtime.MaxScanPluginGapEnabled = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int MaxScanPluginGapDays
    {
        // A value of 5 days is used until the user saves one.
        get => _prefs.Get<int>(Keys.RuleScanPluginGapDays, 5);
        set
        {
            _prefs.Set(Keys.RuleScanPluginGapDays, value);
            _runtime.MaxScanPluginGapDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool RequireCredentialed
    {
        // Defaults to true. The credential, status and plugin-attribute checks are therefore on
        // unless they are turned off.
        get => _prefs.Get<bool>(Keys.RuleRequireCredentialed, true); set
        {
            _prefs.Set(Keys.RuleRequireCredentialed, value);
            _runtime.RequireCredentialed = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool RequireGoodStatus
    {
        get => _prefs.Get<bool>(Keys.RuleRequireGoodStatus, true); set
        {
            _prefs.Set(Keys.RuleRequireGoodStatus, value);
            _runtime.RequireGoodStatus = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool RequirePluginAttributes
    {
        get => _prefs.Get<bool>(Keys.RuleRequirePluginAttributes, true); set
        {
            _prefs.Set(Keys.RuleRequirePluginAttributes, value);
            _runtime.RequirePluginAttributes = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool PoamAgingEnabled
    {
        get => _prefs.Get<bool>(Keys.RulePoamAgingEnabled, true);
        set
        {
            _prefs.Set(Keys.RulePoamAgingEnabled, value);
            _runtime.PoamAgingEnabled = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamAgingVeryHighDays
    {
        // Each of the four aging tiers defaults to 30 days independently. Saving one tier leaves
        // the others at 30.
        get => _prefs.Get<int>(Keys.RulePoamAgingVeryHigh, 30);
        set
        {
            _prefs.Set(Keys.RulePoamAgingVeryHigh, value);
            _runtime.PoamAgingVeryHighDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamAgingHighDays
    {
        get => _prefs.Get<int>(Keys.RulePoamAgingHigh, 30);
        set
        {
            _prefs.Set(Keys.RulePoamAgingHigh, value);
            _runtime.PoamAgingHighDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamAgingModerateDays
    {
        get => _prefs.Get<int>(Keys.RulePoamAgingModerate, 30);
        set
        {
            _prefs.Set(Keys.RulePoamAgingModerate, value);
            _runtime.PoamAgingModerateDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamAgingLowDays
    {
        get => _prefs.Get<int>(Keys.RulePoamAgingLow, 30);
        set
        {
            _prefs.Set(Keys.RulePoamAgingLow, value);
            _runtime.PoamAgingLowDays = value;
            NotifyBusinessRulesChanged();
        }
    }

    public bool PoamAgingFromFirstIdentified
    {
        get => _prefs.Get<bool>(Keys.RulePoamAgingFromFirstIdentified);
        set
        {
            _prefs.Set(Keys.RulePoamAgingFromFirstIdentified, value);
            _runtime.PoamAgingFromFirstIdentified = value;
            NotifyBusinessRulesChanged();
        }
    }

    public int FindingHistoryGraceDays
    {
        // Unlike the other rule options, this value is not mirrored into _runtime. Readers must
        // get it through this property.
        get => _prefs.Get<int>(Keys.FindingHistoryGraceDays, 30);
        set
        {
            // Clamp to a floor of 0 rather than rejecting negative values.
            _prefs.Set(Keys.FindingHistoryGraceDays, Math.Max(0, value));
            // The message is sent on every set, even when the clamped value matches what was
            // already stored. For example, setting -5 stores 0 and still notifies.
            WeakReferenceMessenger.Default.Send(new FindingHistoryOptionsChangedMessage());
        }
    }

    public bool PoamMilestoneWarningEnabled
    {
        get => _prefs.Get<bool>(Keys.RulePoamMilestoneEnabled, true);
        set
        {
            _prefs.Set(Keys.RulePoamMilestoneEnabled, value);
            // The kits always get both values together. Here the days are re-read from the store,
            // which falls back to the kits' own default when the days were never saved.
            _kits.ApplyPoamMilestone(value, PoamMilestoneWarningDays);
            NotifyBusinessRulesChanged();
        }
    }

    public int PoamMilestoneWarningDays
    {
        // The fallback comes from the kits, so the unsaved value follows whatever default the kits
        // report.
        get => _prefs.Get<int>(
            Keys.RulePoamMilestoneDays,
            _kits.DefaultPoamMilestoneWarningDays);
        set
        {
            _prefs.Set(Keys.RulePoamMilestoneDays, value);
            // The enabled flag is read back from the store so the kits receive the current pair.
            // Milestone settings go only to the kits, never to _runtime.
            _kits.ApplyPoamMilestone(PoamMilestoneWarningEnabled, value);
            NotifyBusinessRulesChanged();
        }
    }

    public bool UseDodSeverity
    {
        // The setter has no equality check, so every assignment sends a severity-changed message.
        get => _prefs.Get<bool>(Keys.UseDodSeverity); set
        {
            _prefs.Set(Keys.UseDodSeverity, value);
            _runtime.UseDodSeverity = value;
            NotifySeverityChanged();
        }
    }

    public bool SeverityCvssOverridesNessus
    {
        get => _prefs.Get<bool>(Keys.SeverityCvssOverrides);
        set
        {
            // The equality guard compares against the stored value. Re-assigning the same value
            // therefore writes nothing and sends no message, unlike the rule setters above.
            if (value == SeverityCvssOverridesNessus)
            {
                return;
            }

            _prefs.Set(Keys.SeverityCvssOverrides, value);
            _runtime.SeverityCvssOverridesNessus = value;
            NotifySeverityChanged();
        }
    }

    public bool SeverityTreatVeryHighAsHigh
    {
        get => _prefs.Get<bool>(Keys.SeverityVeryHighAsHigh);
        set
        {
            if (value == SeverityTreatVeryHighAsHigh)
            {
                return;
            }

            _prefs.Set(Keys.SeverityVeryHighAsHigh, value);
            _runtime.SeverityTreatVeryHighAsHigh = value;
            NotifySeverityChanged();
        }
    }

    public SeverityStigUsage StigUsage
    {
        // The enum is stored as an int with a default of 1. A C# enum cast does not validate its
        // input, so a stored int outside the enum's range comes back as an undefined enum value.
        get => (SeverityStigUsage)_prefs.Get<int>(Keys.SeverityStigUsage, 1);
        set
        {
            if (value == StigUsage)
            {
                return;
            }

            _prefs.Set(Keys.SeverityStigUsage, (int)value);
            _runtime.StigUsage = value;
            NotifySeverityChanged();
        }
    }

    public bool SeverityUseCatLabels
    {
        get => _prefs.Get<bool>(Keys.SeverityUseCat);
        set
        {
            // Same guard as the other severity setters: the store, the runtime and the listeners
            // are touched only on a real change.
            if (value == SeverityUseCatLabels)
            {
                return;
            }

            _prefs.Set(Keys.SeverityUseCat, value);
            _runtime.SeverityUseCatLabels = value;
            NotifySeverityChanged();
        }
    }

    public string GroupSeparatorCharacter
    {
        get => _prefs.Get(Keys.GroupSeparator, ", "); set
        {
            // Null or empty input falls back to ", ", so the separator is never empty.
            // Whitespace-only input such as " " is kept as given. No change message is sent.
            var v = string.IsNullOrEmpty(value) ? ", " : value;
            _prefs.Set(Keys.GroupSeparator, v);
            _runtime.GroupSeparatorCharacter = v;
        }
    }

    public bool GroupSeparatorAddReturn
    {
        get => _prefs.Get<bool>(Keys.GroupSeparatorAddReturn); set
        {
            _prefs.Set(Keys.GroupSeparatorAddReturn, value);
            // This option is only mirrored into the runtime object. Nothing is broadcast, so views
            // pick up the change when they next read it.
            _runtime.GroupSeparatorAddReturn = value;
        }
    }

    public string DefaultExportLocation
    {
        // The default is resolved on each read from the user's Documents folder. It is used only
        // while no location has been saved.
        get => _prefs.Get(
            Keys.DefaultExportLocation,
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        // A null value is stored as an empty string rather than being passed to the store.
        set => _prefs.Set(Keys.DefaultExportLocation, value ?? string.Empty);
    }

    public bool ShowDebugInformation
    {
        get => _prefs.Get<bool>(Keys.ShowDebugInformation);
        set => _prefs.Set(Keys.ShowDebugInformation, value);
    }

    public string EmassBaseUrl
    {
        get => _prefs.Get(Keys.EmassBaseUrl, string.Empty);
        set
        {
            // Surrounding whitespace is removed, and null becomes empty, before the value is both
            // stored and mirrored.
            var v = value?.Trim() ?? string.Empty;
            _prefs.Set(Keys.EmassBaseUrl, v);
            _runtime.EmassBaseUrl = v;
        }
    }

    public bool ShowGuidedTours
    {
        get => _prefs.Get<bool>(Keys.ShowGuidedTours, true);
        // The tour preference is not mirrored anywhere. Listeners learn of the change only through
        // the message.
        set { _prefs.Set(Keys.ShowGuidedTours, value); WeakReferenceMessenger.Default.Send(new GuidedToursOptionChangedMessage()); }
    }

    public bool UseEpss
    {
        get => _prefs.Get<bool>(Keys.UseEpss, true);
        set
        {
            _prefs.Set(Keys.UseEpss, value);
            // The static data flag is switched before the message goes out, so receivers
            // refreshing on EpssChangedMessage already see the new state.
            EpssData.Enabled = value;
            WeakReferenceMessenger.Default.Send(new EpssChangedMessage());
        }
    }

    public bool UseCweCci
    {
        get => _prefs.Get<bool>(Keys.UseCweCci, true);
        set
        {
            _prefs.Set(Keys.UseCweCci, value);
            // Same pattern as UseEpss: the static flag is updated first, then listeners are
            // notified.
            CciData.Enabled = value;
            WeakReferenceMessenger.Default.Send(new CciChangedMessage());
        }
    }

    public bool FillHostnamesFromBaseline
    {
        // All four hostname options send the same message type. Receivers cannot tell which option
        // changed and must re-read whatever they need.
        get => _prefs.Get<bool>(Keys.FillHostnamesFromBaseline); set { _prefs.Set(Keys.FillHostnamesFromBaseline, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    public bool FillHostDescriptionsFromBaseline
    {
        get => _prefs.Get<bool>(Keys.FillHostDescriptionsFromBaseline); set { _prefs.Set(Keys.FillHostDescriptionsFromBaseline, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    public bool FqdnHostnameNoticeDismissed
    {
        get => _prefs.Get<bool>(Keys.FqdnHostnameNoticeDismissed); set { _prefs.Set(Keys.FqdnHostnameNoticeDismissed, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    public bool ShortenFqdnHostnames
    {
        get => _prefs.Get<bool>(Keys.ShortenFqdnHostnames); set { _prefs.Set(Keys.ShortenFqdnHostnames, value); WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage()); }
    }

    public string NavDisplayMode
    {
        // Null input is stored as "Minimal", which is also the value returned when nothing is
        // saved.
        get => _prefs.Get(Keys.NavDisplayMode, "Minimal"); set => _prefs.Set(Keys.NavDisplayMode, value ?? "Minimal");
    }

    public bool EulaAccepted
    {
        // This key is read and written as stored, with no message and no runtime mirror.
        get => _prefs.Get<bool>(Keys.EulaAccepted); set => _prefs.Set(Keys.EulaAccepted, value);
    }

    public bool DashboardCountByUniquePlugin
    {
        get => _prefs.Get<bool>(Keys.DashboardCountMode); set => _prefs.Set(Keys.DashboardCountMode, value);
    }

    // Analyze workspace tabs + coverage toggles
    public string AnalyzeTabsJson
    {
        // The JSON text is stored as given and is not parsed or validated here. Callers own its
        // format, and null is stored as empty.
        get => _prefs.Get(Keys.AnalyzeTabs, string.Empty); set => _prefs.Set(Keys.AnalyzeTabs, value ?? string.Empty);
    }

    public string CoverageChecksJson
    {
        get => _prefs.Get(Keys.CoverageChecks, string.Empty); set => _prefs.Set(Keys.CoverageChecks, value ?? string.Empty);
    }

    /// <summary>
    /// Re-read every saved preference into the in-memory runtime state and
    /// push the rule settings to the kits.
    /// </summary>
    public void ApplyToRuntime()
    {
        // Each right-hand side goes through a getter, so the runtime receives either the saved
        // value or that getter's default. This pass sends no change messages.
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
        // The milestone pair goes only to the kits. It is applied before the per-key rule
        // delegates and the risk seeds.
        _kits.ApplyPoamMilestone(
            PoamMilestoneWarningEnabled,
            PoamMilestoneWarningDays);

        // Each of these hands the kits a getter delegate, and the kits decide which keys to query.
        ApplyPoamFieldRules();
        ApplyPoamCorrectionRules();
        ApplyHostMatchRules();
        ApplyRiskSeeds();
        // Display options are copied last. AggregateHostsFirst is read through its getter with no
        // explicit default.
        _runtime.AggregateHostsFirst = AggregateHostsFirst;
        _runtime.GroupSeparatorCharacter = GroupSeparatorCharacter;
        _runtime.GroupSeparatorAddReturn = GroupSeparatorAddReturn;
        _runtime.EmassBaseUrl = EmassBaseUrl;
    }

    // ---------------------------------------------------------------
    // Recently-opened files
    // ---------------------------------------------------------------

    public IReadOnlyList<string> GetRecentFiles(string key)
    {
        // Paths that no longer exist as a file or folder are hidden from the result but stay in
        // the stored list. They still count toward MaxRecent.
        return ReadList($"mru.{key}").Where(p => File.Exists(p) || Directory.Exists(p)).ToList();
    }

    public void AddRecentFile(string key, string path)
    {
        // Null, empty or whitespace-only paths are ignored and the list is left unchanged.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        var prefKey = $"mru.{key}";
        var list = ReadList(prefKey);
        // Duplicates are matched case-insensitively. For example, adding C:\Data\a.nessus when
        // c:\data\A.nessus is stored drops the old entry and puts the new spelling first.
        list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        list.Insert(0, path);
        // With 11 entries after the insert, RemoveRange(10, 1) drops the oldest one, leaving 10.
        if (list.Count > MaxRecent)
        {
            list.RemoveRange(MaxRecent, list.Count - MaxRecent);
        }

        WriteList(prefKey, list);
    }

    public void RemoveRecentFile(string key, string path)
    {
        var prefKey = $"mru.{key}";
        var list = ReadList(prefKey);
        // The list is written back only when at least one case-insensitive match was removed, so
        // removing an absent path leaves the store untouched.
        if (list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            WriteList(prefKey, list);
        }
    }

    public void ClearRecentFiles(string key)
    {
        // The whole key is deleted. ReadList then finds no value and returns an empty list.
        _prefs.Remove($"mru.{key}");
    }

    // ---------------------------------------------------------------
    // Flyout: click-to-edit per page
    // ---------------------------------------------------------------

    public bool GetOpenDetailsOnClick(string pageKey)
    {
        // Defaults to true, so the detail flyout opens on click for any page that has not been
        // configured.
        return _prefs.Get($"drawerOnClick.{pageKey}", true);
    }

    public void SetOpenDetailsOnClick(string pageKey, bool value)
    {
        _prefs.Set($"drawerOnClick.{pageKey}", value);
    }

    // ---------------------------------------------------------------
    // Startup autoload
    // ---------------------------------------------------------------

    public bool GetLoadOnStartup(string key)
    {
        // Defaults to false, so nothing autoloads unless it is enabled for that key.
        return _prefs.Get($"startup.{key}", false);
    }

    public void SetLoadOnStartup(string key, bool value)
    {
        _prefs.Set($"startup.{key}", value);
    }

    /// <summary>
    /// Whether the imported session is restored on launch. Off by default.
    /// </summary>
    public bool RestoreSessionOnStartup
    {
        // No default is passed, so the value comes from the store's handling of a missing bool.
        get => _prefs.Get<bool>(Keys.RestoreSessionOnStartup);
        set => _prefs.Set(Keys.RestoreSessionOnStartup, value);
    }

    // ---------------------------------------------------------------
    // POA&M export: per-field required overrides
    // ---------------------------------------------------------------

    public bool GetPoamFieldRequired(string key)
    {
        // Defaults to true, so every POA&M field counts as required until it is explicitly
        // switched off.
        return _prefs.Get($"opt.rule.poamField.{key}", true);
    }

    public void SetPoamFieldRequired(string key, bool value)
    {
        _prefs.Set($"opt.rule.poamField.{key}", value);
        // After one key changes, the full field-rule set is re-pushed to the kits through the
        // getter delegate, and only then are listeners notified.
        ApplyPoamFieldRules();
        NotifyBusinessRulesChanged();
    }

    private void ApplyPoamFieldRules()
    {
        _kits.ApplyPoamFieldRules(GetPoamFieldRequired);
    }

    // ---------------------------------------------------------------
    // POA&M export: toggleable correction rules
    // ---------------------------------------------------------------

    public bool GetPoamCorrectionRule(string key)
    {
        // Defaults to true, so every correction rule is active until it is disabled.
        return _prefs.Get($"opt.rule.poamCorrection.{key}", true);
    }

    public void SetPoamCorrectionRule(string key, bool value)
    {
        _prefs.Set($"opt.rule.poamCorrection.{key}", value);
        // Same order as SetPoamFieldRequired: store, then a full re-push to the kits, then notify.
        ApplyPoamCorrectionRules();
        NotifyBusinessRulesChanged();
    }

    public bool GetHostMatchRule(string key, bool fallback)
    {
        // Unlike the other per-key getters, the caller supplies the default. This lets the kits
        // give each host-match rule its own fallback.
        return _prefs.Get($"opt.rule.hostMatch.{key}", fallback);
    }

    public void SetHostMatchRule(string key, bool value)
    {
        _prefs.Set($"opt.rule.hostMatch.{key}", value);
        ApplyHostMatchRules();
        // Host-match changes send both the hostname-fill message and the business-rules message,
        // because both groups of listeners depend on them.
        WeakReferenceMessenger.Default.Send(new HostnameFillOptionChangedMessage());
        NotifyBusinessRulesChanged();
    }

    public (string Severity, string Relevance, string Impact) GetRiskSeed(
        string rawSeverity)
    {
        // The three values are stored as one string in the form "severity|relevance|impact".
        var stored = _prefs.Get($"opt.rule.riskSeed.{rawSeverity}", "");
        var parts = stored.Split('|', StringSplitOptions.None);
        // For example, "High|Medium|Low" yields three parts. An unset key gives "", which splits
        // into one part, and any value whose parts contain an extra '|' gives more than three.
        // Both cases return three empty strings.
        return parts.Length == 3 ? (parts[0], parts[1], parts[2]) : ("", "", "");
    }

    public void SetRiskSeed(
        string rawSeverity,
        string severity,
        string relevance,
        string impact)
    {
        // The parts are joined without escaping. A '|' inside any part makes GetRiskSeed read the
        // whole entry back as empty.
        _prefs.Set(
            $"opt.rule.riskSeed.{rawSeverity}",
            $"{severity}|{relevance}|{impact}");
        ApplyRiskSeeds();
        NotifyBusinessRulesChanged();
    }

    private void ApplyRiskSeeds()
    {
        // Only severities the kits list are applied. Seeds saved under other raw severities are
        // left in the store but ignored.
        foreach (var raw in _kits.RiskSeedSeverities)
        {
            var (sev, rel, imp) = GetRiskSeed(raw);
            // Whenever the kits reject a triple, that severity gets the kits' default seed. An
            // unset entry comes back as three empty strings, and if the kits reject that too, it
            // falls back to the default as well.
            if (!_kits.TryApplyRiskSeed(raw, sev, rel, imp))
            {
                // A rejected non-empty entry is deleted so it is not retried on later passes. An
                // all-empty result is left alone, since no entry may exist to delete.
                if (sev.Length > 0 || rel.Length > 0 || imp.Length > 0)
                {
                    _prefs.Remove($"opt.rule.riskSeed.{raw}");
                }

                _kits.ApplyDefaultRiskSeed(raw);
            }
        }
    }

    private void ApplyHostMatchRules()
    {
        // The kits get GetHostMatchRule as a delegate and supply the fallback for each key they
        // query.
        _kits.ApplyHostMatchRules(GetHostMatchRule);
    }

    private void ApplyPoamCorrectionRules()
    {
        _kits.ApplyPoamCorrectionRules(GetPoamCorrectionRule);
    }

    // ---------------------------------------------------------------
    // Display aggregation: dedup/roll-up grid rows and exports
    // ---------------------------------------------------------------

    public bool AggregateHostsFirst
    {
        get => _prefs.Get<bool>(Keys.AggregateHostsFirst); set
        {
            _prefs.Set(Keys.AggregateHostsFirst, value);
            _runtime.AggregateHostsFirst = value;
            // This option skips the messenger helpers. It sends a table-updated message naming
            // "_dtVulns" so listeners for that table refresh.
            WeakReferenceMessenger.Default.Send(new TableUpdatedMessage("_dtVulns"));
        }
    }

    // ---------------------------------------------------------------
    // Active session
    // ---------------------------------------------------------------

    public IReadOnlyList<string> GetSessionFiles(string key)
    {
        // Unlike GetRecentFiles, session paths are returned with no existence check.
        return ReadList($"session.{key}");
    }

    public void SetSessionFiles(string key, IEnumerable<string> paths)
    {
        // The whole stored list is replaced with the given paths, in their given order and
        // including duplicates.
        WriteList($"session.{key}", paths.ToList());
    }

    public bool GetUseBaseline(string listKey)
    {
        // Defaults to false for any list key never set.
        return _prefs.Get($"useBaseline.{listKey}", false);
    }

    public void SetUseBaseline(string listKey, bool value)
    {
        _prefs.Set($"useBaseline.{listKey}", value);
    }

    // ---------------------------------------------------------------
    // Detail drawer: per-tab visible fields
    // ---------------------------------------------------------------

    public bool GetDrawerFieldVisible(string tabKey, string fieldName)
    {
        // The key combines the tab and field names. Every field is visible until it is hidden.
        return _prefs.Get($"drawer.{tabKey}.{fieldName}", true);
    }

    public void SetDrawerFieldVisible(string tabKey, string fieldName, bool visible)
    {
        _prefs.Set($"drawer.{tabKey}.{fieldName}", visible);
    }

    // ---------------------------------------------------------------
    // Internals
    // ---------------------------------------------------------------

    private List<string> ReadList(string prefKey)
    {
        // A missing key reads as an empty string, which short-circuits to an empty list.
        var raw = _prefs.Get(prefKey, string.Empty);
        if (string.IsNullOrEmpty(raw))
        {
            return [];
        }

        try
        {
            // A stored JSON null deserializes to null and becomes an empty list.
            return JsonSerializer.Deserialize<List<string>>(raw) ?? [];
        }
        catch
        {
            // A corrupt entry is treated as empty.
            return [];
        }
    }

    private void WriteList(string prefKey, List<string> list)
    {
        // The list is written as a JSON array string, which is the format ReadList parses back.
        _prefs.Set(prefKey, JsonSerializer.Serialize(list));
    }
}
