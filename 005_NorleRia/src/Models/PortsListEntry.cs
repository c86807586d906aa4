using System.Text.Json.Serialization;

using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.Models;

/// <summary>
/// A known TCP/UDP port (application, service, protocol, ports and comments) with the hosts it
/// was seen on and when it was added or removed. Editable, JSON-serialized row.
/// </summary>
public partial class PortsListEntry : ObservableObject, IListEntry
{
	/// <summary>
	/// JSON names are pinned so renaming these fields does not change the saved file format.
	/// </summary>
	[ObservableProperty]
	[property: JsonPropertyName("Application")]
	private string application;

	[ObservableProperty]
	[property: JsonPropertyName("Protocol")]
	private string protocol;

	[ObservableProperty]
	[property: JsonPropertyName("Service")]
	private string service;

	[ObservableProperty]
	[property: JsonPropertyName("Ports")]
	private string ports;

	[ObservableProperty]
	[property: JsonPropertyName("Comments")]
	private string comments;

	/// <summary>
	/// This JSON name contains spaces, as do the date keys below, so existing saved files depend on
	/// these exact strings.
	/// </summary>
	[ObservableProperty]
	[property: JsonPropertyName("Identified by Scan")]
	private bool identifiedByScan;

	/// <summary>
	/// Replacing the list raises a change for HostnamesDisplay, but adding to or removing from the
	/// same list instance does not.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HostnamesDisplay))]
	[property: JsonPropertyName("Hostnames")]
	private List<string> hostnames;

	/// <summary>
	/// Both dates are nullable; null means the event was not recorded.
	/// </summary>
	[ObservableProperty]
	[property: JsonPropertyName("Date Added")]
	private DateTime? dateAdded;

	[ObservableProperty]
	[property: JsonPropertyName("Date Removed")]
	private DateTime? dateRemoved;

	/// <summary>Hostnames joined one-per-line for display (read-only).</summary>
	[JsonIgnore]
	public string HostnamesDisplay =>
		Hostnames is { Count: > 0 } ? string.Join(Environment.NewLine, Hostnames) : "Not recorded";
}
