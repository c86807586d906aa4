/*
 * Keeps this tab's port display in step with the bound ReachablePorts list. When the property is
 * given a new list, the changed handler moves the collection-change subscription from the old list
 * to the new one, then redraws. After that, adds, removes or resets in an observable list redraw
 * through the callback. A plain IList without change notifications redraws only when the property
 * itself is reassigned.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Maui.MaterialFrame;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using NorleRia.Messages;
using ReportKit;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using NorleRia.Views;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;

namespace NorleRia.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DashboardScanStatusTab : ContentView
{
    #region Properties (INotifyPropertyChanged)

    /// <summary>
    /// No default value is given, so the list starts as null; setting it back to null unsubscribes
    /// from the old list and still refreshes.
    /// </summary>
    public static readonly BindableProperty ReachablePortsProperty = BindableProperty.Create(
        nameof(ReachablePorts), 
        typeof(IList), 
        typeof(DashboardScanStatusTab), 
        propertyChanged: OnCollectionChanged);

    private static void OnCollectionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DashboardScanStatusTab view)
        {
            // 1. Unsubscribe from the old list
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                // Detaching first stops a replaced list from still redrawing this view and from
                // keeping it referenced through the event.
                oldCollection.CollectionChanged -= view.OnCollectionChangedCallback;
            }

            // 2. Subscribe to the new list
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += view.OnCollectionChangedCallback;
            }

            // 3. Refresh the port displays
            view.UpdatePortDisplays();
        }
    }

    /// <summary>
    /// Ignores which items changed and redraws everything on every notification.
    /// </summary>
    private void OnCollectionChangedCallback(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdatePortDisplays();
    }
        #endregion

    private sealed class EmptyState
    {
        public EmptyState()
        {
        }
    }
}
