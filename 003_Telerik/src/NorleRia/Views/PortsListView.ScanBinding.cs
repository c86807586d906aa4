/*
 * Builds a typed two-way binding to a ports list entry's IdentifiedByScan flag.
 */
using NorleRia.ViewModels;
using NorleRia.Models;

namespace NorleRia.Views;

public partial class PortsListView : ContentView
{
    /// <summary>
    /// Two-way mode lets the bound control write changes back to the entry.
    /// </summary>
    private static BindingBase CreateIdentifiedByScanBinding() =>
        Binding.Create(static (PortsListEntry entry) => entry.IdentifiedByScan, BindingMode.TwoWay);
}
