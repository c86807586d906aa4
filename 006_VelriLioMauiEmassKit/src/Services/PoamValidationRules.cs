using System;
using System.Collections.Generic;
namespace VelriLio.Maui.EmassKit.Services
{
    /// <summary>
    /// App-wide toggles for the ten completeness rules applied when exporting.
    /// Every default is <c>true</c>. The values are held in memory only and are
    /// not persisted between launches.
    /// </summary>
    public static class PoamValidationRules
    {
        /// <summary>
        /// Static, so one set of values is shared by every export in the process; a change made
        /// here applies to all later exports until changed again or reset.
        /// </summary>
        public static bool RequireSecurityChecks { get; set; } = true;
        public static bool RequireControlsAps { get; set; } = true;
        public static bool RequireComments { get; set; } = true;
        public static bool RequireIdentificationSourceDetails { get; set; } = true;
        public static bool RequireDevicesAffected { get; set; } = true;
        public static bool RequirePredisposingConditions { get; set; } = true;
        public static bool RequireThreatDescription { get; set; } = true;
        public static bool RequireImpactDescription { get; set; } = true;
        public static bool RequireRecommendations { get; set; } = true;
        /// <summary>
        /// A new rule needs both a property here and an entry in All, because ResetToDefaults and
        /// anything built from All only see the listed entries.
        /// </summary>
        public static bool RequireMilestoneStatusComments { get; set; } = true;

        /// <summary>
        /// The ten rules in order, each with a Get/Set pair over the static
        /// property it toggles.
        /// </summary>
        public static IReadOnlyList<PoamValidationSwitch> All { get; } = new[]
        {
            new PoamValidationSwitch("SecurityChecks", "Security Checks",
                () => RequireSecurityChecks, v => RequireSecurityChecks = v),
            new PoamValidationSwitch("ControlsAps", "Controls / APs",
                () => RequireControlsAps, v => RequireControlsAps = v),
            new PoamValidationSwitch("Comments", "Comments",
                () => RequireComments, v => RequireComments = v),
            new PoamValidationSwitch("IdentificationSourceDetails", "Identification Source Details",
                () => RequireIdentificationSourceDetails, v => RequireIdentificationSourceDetails = v),
            new PoamValidationSwitch("DevicesAffected", "Devices Affected",
                () => RequireDevicesAffected, v => RequireDevicesAffected = v),
            new PoamValidationSwitch("PredisposingConditions", "Predisposing Conditions",
                () => RequirePredisposingConditions, v => RequirePredisposingConditions = v),
            new PoamValidationSwitch("ThreatDescription", "Threat Description",
                () => RequireThreatDescription, v => RequireThreatDescription = v),
            new PoamValidationSwitch("ImpactDescription", "Impact Description",
                () => RequireImpactDescription, v => RequireImpactDescription = v),
            new PoamValidationSwitch("Recommendations", "Recommendations",
                () => RequireRecommendations, v => RequireRecommendations = v),
            new PoamValidationSwitch("MilestoneStatusComments", "Milestone Status Comments",
                () => RequireMilestoneStatusComments, v => RequireMilestoneStatusComments = v),
        };

        /// <summary>
        /// Restores all rules to their default (all <c>true</c>).
        /// </summary>
        public static void ResetToDefaults()
        {
            // Resets through the All entries rather than the properties, so a rule left out of All
            // keeps its current value.
            foreach (var rule in All)
                rule.Set(true);
        }
    }

    /// <summary>
    /// One "Require X" toggle: a key, a label and two function references
    /// onto a <see cref="PoamValidationRules"/> static property.
    /// </summary>
    public sealed record PoamValidationSwitch(
        string Key,
        string DisplayName,
        Func<bool> Get,
        Action<bool> Set);
}
