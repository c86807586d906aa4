/*
 * Names the five test-result source labels and their default priority order.
 * PriorityConfig.CreateDefault builds one PriorityItem per label from that order.
 */
using System.Collections.Generic;

namespace VelriLio.Maui.EmassKit.Models;

/// <summary>The test-result source labels, in their default priority order.</summary>
public static class TrSources
{
    public const string NonCompliant = "Non-Compliant - Technical";
    public const string Compliant = "Compliant - Technical";
    public const string ApOffline = "AP Offline File";
    public const string Previous = "Previous - From TRExport";
    public const string Csv = "CSV - Latest Results";

    /// <summary>
    /// CreateDefault builds its items in this order, so rearranging it changes the default list.
    /// </summary>
    public static readonly IReadOnlyList<string> DefaultOrder = new[]
    {
        NonCompliant, Compliant, ApOffline, Previous, Csv
    };
}
