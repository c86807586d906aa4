/*
 * Builds the plain text for the IAVM detail drawer from the view model's drawer properties and
 * formats it through a shared helper that skips blank parts. It can also look up the first
 * vulnerability row for a plugin ID in the Nessus table held by the coordinator.
 */
using System.Data;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorleRia.Helpers;
using System.ComponentModel;
using NorleRia.Services;
using VelriLio.Maui.EmassKit.Services;

namespace NorleRia.ViewModels;

public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Plugin / Description / Output text for the IAVM drawer: the
    /// description carried in the vuln row at import plus the raw plugin
    /// output for the selected IAVM's plugin.
    /// </summary>
    public string BuildIavmDrawerText()
    {
        // The title comes first, then the reference and plugin ID as labeled lines.
        return BuildPluginDrawerText(
            IavmDrawerTitle,
            ("External Reference", IavmDrawerRef),
            ("Plugin ID", IavmDrawerPluginId),
            IavmDrawerDescription,
            IavmDrawerOutput);
    }

    private System.Data.DataRow? FindVulnByPluginId(string pluginId)
    {
        // A null or empty ID returns null before the table is scanned.
        if (string.IsNullOrEmpty(pluginId)) return null;
        // This is a linear scan: the first row whose PluginID text matches wins, and no match
        // gives null.
        return _coordinator.Nessus._dtVulns.AsEnumerable()
            .FirstOrDefault(v => v["PluginID"]?.ToString() == pluginId);
    }

    private static string BuildPluginDrawerText(string title, (string Label, string Value) meta1, (string Label, string Value) meta2, string description, string output)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(title);
        // A metadata line with a blank value is dropped entirely, so a missing reference puts the
        // Plugin ID line right under the title.
        if (!string.IsNullOrWhiteSpace(meta1.Value))
            sb.AppendLine($"{meta1.Label}: {meta1.Value}");
        if (!string.IsNullOrWhiteSpace(meta2.Value))
            sb.AppendLine($"{meta2.Label}: {meta2.Value}");
        if (!string.IsNullOrWhiteSpace(description))
        {
            // A blank line separates each section heading from the text above it.
            sb.AppendLine();
            sb.AppendLine("Description");
            sb.AppendLine(description);
        }
        if (!string.IsNullOrWhiteSpace(output))
        {
            sb.AppendLine();
            sb.AppendLine("Plugin Output");
            sb.AppendLine(output);
        }
        return sb.ToString();
    }
}
