/*
 * Finds an options tab by its header text, preferring a case-insensitive exact match over a
 * substring match.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    private static TabViewItem? SearchHeader(string name, IEnumerable<TabViewItem> tabs)
    {
        // Exact matching runs first, so "Search" picks a tab titled "Search" over an earlier
        // "Search History". Tabs with null headers never match, and the result is null when
        // nothing matches.
        return tabs.FirstOrDefault(t => string.Equals(t.HeaderText, name, StringComparison.OrdinalIgnoreCase)) ??
            tabs.FirstOrDefault(t => t.HeaderText?.Contains(name, StringComparison.OrdinalIgnoreCase) == true);
    }
}
