using System.Collections.Generic;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Flat display row for the Testplan modal's read-only STIG table.
/// <see cref="Hosts"/> is pre-joined with ", " so the grid can bind to a
/// single string column instead of needing a nested grid.
/// </summary>
public sealed class TestplanStigRow
{
    public TestplanStigRow(string stigId, string title, string version,
                           string release, IReadOnlyList<string> hosts)
    {
        StigId = stigId;
        Title = title;
        Version = version;
        Release = release;
        // The list is joined once here, so later changes to it do not show; for example, ["a",
        // "b"] gives "a, b" with HostCount 2.
        Hosts = string.Join(", ", hosts);
        // A null hosts list throws at the Join above.
        HostCount = hosts.Count;
    }

    public string StigId { get; }
    public string Title { get; }
    public string Version { get; }
    public string Release { get; }
    public string Hosts { get; }
    public int HostCount { get; }
}
