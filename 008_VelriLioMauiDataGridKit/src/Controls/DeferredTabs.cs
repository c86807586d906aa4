/*
 * Takes the content off every tab except the one currently shown and keeps it in a dictionary
 * local to this call. It puts that content back on a tab the first time a PropertyChanged event
 * reports that tab as SelectedItem.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>Populates Telerik tab content only when each tab is first selected.</summary>
public static class DeferredTabs
{
    public static void Apply(RadTabView tabs)
    {
        var visible = tabs.SelectedItem ?? tabs.Items.FirstOrDefault();
        var waiting = new Dictionary<TabViewItem, View>();
        foreach (var tab in tabs.Items)
        {
            // Tabs without content are skipped, so they never enter the dictionary and are never
            // waited on.
            if (ReferenceEquals(tab, visible) || tab.Content is not { } content)
                continue;

            waiting[tab] = content;
            tab.Content = null;
        }
        if (waiting.Count == 0)
            return;

        PropertyChangedEventHandler handler = null;
        handler = (_, e) =>
        {
            if (e.PropertyName != nameof(RadTabView.SelectedItem) ||
                tabs.SelectedItem is not { } selected ||
                !waiting.Remove(selected, out var content))
            {
                return;
            }

            selected.Content = content;
            // After every deferred tab has been shown, the handler detaches itself. This is why it
            // is declared as null before the lambda is assigned, so the lambda can refer to it.
            if (waiting.Count == 0)
                tabs.PropertyChanged -= handler;
        };
        tabs.PropertyChanged += handler;
    }
}
