/*
 * Holds one host's name, info and STIG entries for a baseline.
 */
namespace VelriLio.Maui.Baseline.Models;

public sealed class BaselineHost
{
    public string Name { get; set; } = "";
    public HostInfo Info { get; set; } = new();
    public List<StigEntry> Stigs { get; set; } = [];
}
