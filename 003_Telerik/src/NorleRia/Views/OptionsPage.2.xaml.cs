using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    /// <summary>
    /// Maps an old section name to its current tab header, matched case-insensitively, so requests
    /// using the former name still find the tab.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Business Rules"] = "POA&M Rules"
    };

    private static TabViewItem? SearchHeader(string name, IEnumerable<TabViewItem> tabs)
    {
        // An exact header match wins; only when none exists does the first header containing the
        // name get returned, or null if neither matches.
        return tabs.FirstOrDefault(t => string.Equals(t.HeaderText, name, StringComparison.OrdinalIgnoreCase)) ??
            tabs.FirstOrDefault(t => t.HeaderText?.Contains(name, StringComparison.OrdinalIgnoreCase) == true);
    }
}
