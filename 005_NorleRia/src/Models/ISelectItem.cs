using System.ComponentModel;

namespace NorleRia.Models;

/// <summary>
/// A checkbox row in a host / port selection popup. Replaces the v1 per-row
/// <c>RoutedEventHandler</c> hookup with a typed interface so the page VM owns one
/// <see cref="PropertyChangedEventHandler"/> on the picker instead of registering one per row.
/// </summary>
public interface ISelectItem : INotifyPropertyChanged
{
    /// <summary>
    /// Toggling this raises PropertyChanged, which the page's single handler on the picker relies
    /// on; a setter that skips the event leaves the selection out of sync.
    /// </summary>
    bool IsSelected { get; set; }
    /// <summary>
    /// Main label of the row, with Secondary as the supporting text beneath it.
    /// </summary>
    string Primary { get; }
    string Secondary { get; }
}
