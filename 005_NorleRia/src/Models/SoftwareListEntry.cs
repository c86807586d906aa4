/*
 * Holds one software-list record whose JSON keys, many with spaces or punctuation, are set per
 * property through JsonPropertyName. The CommunityToolkit source generator turns each annotated
 * private field into a public property that raises change notifications. The two read-only
 * properties at the end are derived from IdentifiedByScan and Hostnames, kept out of JSON, and
 * re-announced whenever those source properties change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace NorleRia.Models;

public partial class SoftwareListEntry : ObservableObject, IListEntry
{
    [ObservableProperty]
    [property: JsonPropertyName("Software")]
    private string software;

    [ObservableProperty]
    [property: JsonPropertyName("Software Name")]
    private string displayName;

    [ObservableProperty]
    [property: JsonPropertyName("Version")]
    private string version;

    [ObservableProperty]
    [property: JsonPropertyName("On Software List")]
    private bool onSoftwareList;

    /// <summary>
    /// Setting this also raises PropertyChanged for KeyEditable, so anything bound to that inverse
    /// flag refreshes too.
    /// </summary>
    [ObservableProperty]
    [property: JsonPropertyName("Identified by Scan")]
    [NotifyPropertyChangedFor(nameof(KeyEditable))]
    private bool identifiedByScan;

    /// <summary>
    /// Notification fires only when a different list is assigned; adding to or removing from the
    /// current list leaves HostnamesDisplay stale.
    /// </summary>
    [ObservableProperty]
    [property: JsonPropertyName("Hostnames")]
    [NotifyPropertyChangedFor(nameof(HostnamesDisplay))]
    private List<string> hostnames;

    [ObservableProperty]
    [property: JsonPropertyName("Date Added")]
    private DateTime? dateAdded;

    [ObservableProperty]
    [property: JsonPropertyName("Date Removed")]
    private DateTime? dateRemoved;

    [ObservableProperty]
    [property: JsonPropertyName("Software Type")]
    private string softwareType;

    [ObservableProperty]
    [property: JsonPropertyName("Software Vendor")]
    private string softwareVendor;

    [ObservableProperty]
    [property: JsonPropertyName("Approval Status")]
    private string approvalStatus;

    [ObservableProperty]
    [property: JsonPropertyName("End of Life/Support Date")]
    private DateTime? endOfLifeDate;

    [ObservableProperty]
    [property: JsonPropertyName("Critical")]
    private bool critical;

    [ObservableProperty]
    [property: JsonPropertyName("Location")]
    private string location;

    [ObservableProperty]
    [property: JsonPropertyName("Purpose")]
    private string purpose;

    [JsonIgnore]
    public bool KeyEditable => !IdentifiedByScan;

    /// <summary>
    /// A null or empty list yields "Not recorded"; a list of "a" and "b" yields them on two lines.
    /// </summary>
    [JsonIgnore]
    public string HostnamesDisplay =>
        Hostnames is { Count: > 0 }
            ? string.Join(Environment.NewLine, Hostnames)
            : "Not recorded";
}
