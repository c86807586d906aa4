using System.Collections.Generic;
using System.Xml.Linq;

namespace NorleRia.Helpers;

/// <summary>The identity of a host inside a parsed scan, extracted from a <c>.nessus</c>
/// <c>&lt;ReportHost&gt;</c> element. Identifiers drive the cross-scan grouping (the "single
/// pane"); <see cref="InstanceKey"/> decides same-host-same-scan merging.</summary>
public sealed record HostIdentity(
	string FilePath, string? Ip, string? Hostname, bool NameResolved, IReadOnlyList<string> Identifiers)
{
	/// <summary><see cref="HostIdentityRules.InstanceKey"/> of this host.</summary>
	public string InstanceKey => HostIdentityRules.InstanceKey(FilePath, Ip);
}

/// <summary>
/// Raw-value view of a <c>&lt;ReportHost&gt;</c>'s <c>&lt;HostProperties&gt;</c> tags — the one shared
/// walk for the parsers that read host tags. Values are kept raw; each consumer applies its own
/// trim / null-or-whitespace policy.
/// </summary>
internal sealed class HostTags
{
	private readonly List<(string Name, string Value)> _all = new();
	/// <summary>
	/// Lookups are case-sensitive, so "Host-IP" and "host-ip" are different tags.
	/// </summary>
	private readonly Dictionary<string, string> _first = new(StringComparer.Ordinal);

	public HostTags(XElement host)
	{
		// Only tags directly under a HostProperties child are read; several HostProperties blocks
		// are walked in document order.
		foreach (var tag in host.Elements("HostProperties").Elements("tag"))
		{
			var name = (string?)tag.Attribute("name");
			var value = tag.Value;
			// Tags with no name attribute still go into the ordered list and count, with a null
			// name despite the declared type.
			_all.Add((name!, value));
			// Nameless tags can't be looked up by name, so only named ones enter the lookup.
			if (name is not null)
				_first.TryAdd(name, value); // first occurrence wins; later same-name tags ignored
		}
	}

	/// <summary>How many tags the host declared.</summary>
	public int Count => _all.Count;

	/// <summary>Every declared <c>name</c> → raw value pair, in document order.</summary>
	public IReadOnlyList<(string Name, string Value)> All => _all;

	/// <summary>The first tag's raw value, or <c>null</c> when absent.</summary>
	public string? Raw(string name) => _first.TryGetValue(name, out var v) ? v : null;

	/// <summary>The first tag's value trimmed, or <c>null</c> when absent.</summary>
	public string? Trimmed(string name) => Raw(name)?.Trim();
}
