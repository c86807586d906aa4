/*
 * Holds app-wide static switches and AP lists that decide which POA&M correction checks run and
 * which AP identifiers they expect. Each boolean flag is paired with an entry in All, whose getter
 * and setter lambdas read and assign that same static property, so changing a flag directly or
 * through All changes one shared value. ResetToDefaults works only through All.
 */
namespace VelriLio.Maui.EmassKit.Services;

/// <summary>Which <see cref="PoamCorrectionService"/> checks are active. Each is on by default.</summary>
public static class PoamCorrectionRules
{
    /// <summary>
    /// Each flag starts true; a flag added here without a matching All entry would be skipped by
    /// ResetToDefaults.
    /// </summary>
    public static bool CheckDevicesAffected { get; set; } = true;
    public static bool CheckRawSeverity { get; set; } = true;
    public static bool CheckNotOpenInTestResults { get; set; } = true;
    public static bool CheckMilestoneDates { get; set; } = true;
    public static bool CheckMilestonesPresent { get; set; } = true;
    public static bool CheckAbsentFromTestResults { get; set; } = true;
    public static bool CheckDeviceScanQuality { get; set; } = true;
    public static bool CheckControlIsAp { get; set; } = true;
    public static bool CheckPatchControls { get; set; } = true;
    public static bool CheckUnsupportedControls { get; set; } = true;

    /// <summary>The APs a missing patch maps to; each group lists alternatives, the first is named.</summary>
    public static IReadOnlyList<IReadOnlyList<string>> DefaultPatchControls { get; } = [["SI-02a"]];

    /// <summary>The APs an unsupported product is entered against.</summary>
    public static IReadOnlyList<string> DefaultUnsupportedControls { get; } = ["SA-22a"];

    /// <summary>Vulnerability ids that show a host has extended support (ESU).</summary>
    public static IReadOnlyList<string> DefaultExtendedSupportIds { get; } = [];

    /// <summary>
    /// These start as the Default lists themselves; assigning replaces the whole list, so the
    /// get-only Default values remain available for restoring.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<string>> PatchControls { get; set; } = DefaultPatchControls;
    public static IReadOnlyList<string> UnsupportedControls { get; set; } = DefaultUnsupportedControls;
    public static IReadOnlyList<string> ExtendedSupportIds { get; set; } = DefaultExtendedSupportIds;

    /// <summary>Every AP the host's CCI mapping knows; empty when none is loaded.</summary>
    public static IReadOnlyCollection<string> KnownAps { get; set; } = [];

    /// <summary>
    /// Only the argument is trimmed, not the stored entries, and the match ignores case, so "
    /// si-02a " matches "SI-02a". With no KnownAps loaded, this returns false for every input.
    /// </summary>
    public static bool IsKnownAp(string ap) => KnownAps.Contains(ap.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Turns every check back on.</summary>
    public static void ResetToDefaults()
    {
        // Only the ten flags are reset; PatchControls, UnsupportedControls, ExtendedSupportIds and
        // KnownAps keep whatever was last assigned.
        foreach (var s in All) s.Set(true);
    }

    /// <summary>
    /// Each entry pairs a key and a label with lambdas over one flag, so the entry holds no copy of
    /// the flag's value.
    /// </summary>
    public static IReadOnlyList<PoamValidationSwitch> All { get; } =
    [
        new("DevicesAffected", "Devices Affected disagrees with the scan", () => CheckDevicesAffected, v => CheckDevicesAffected = v),
        new("RawSeverity", "Raw Severity disagrees with the scan", () => CheckRawSeverity, v => CheckRawSeverity = v),
        new("NotOpenInTestResults", "Item is Ongoing but no test result is open", () => CheckNotOpenInTestResults, v => CheckNotOpenInTestResults = v),
        new("MilestoneDates", "Last milestone expired or due soon", () => CheckMilestoneDates, v => CheckMilestoneDates = v),
        new("MilestonesPresent", "Item has no milestones", () => CheckMilestonesPresent, v => CheckMilestonesPresent = v),
        new("AbsentFromTestResults", "Scan-sourced item no longer appears in the scans", () => CheckAbsentFromTestResults, v => CheckAbsentFromTestResults = v),
        new("DeviceScanQuality", "Devices Affected includes assets not scanned credentialed and good", () => CheckDeviceScanQuality, v => CheckDeviceScanQuality = v),
        new("ControlIsAp", "Controls / APs lists a control, not an AP", () => CheckControlIsAp, v => CheckControlIsAp = v),
        new("PatchControls", "A missing patch lacks its patch APs", () => CheckPatchControls, v => CheckPatchControls = v),
        new("UnsupportedControls", "Unsupported software lacks its AP", () => CheckUnsupportedControls, v => CheckUnsupportedControls = v),
    ];
}
