namespace NorleRia.Models;

/// <summary>The fields the list editors read on every entry of the Ports and Software lists.</summary>
public interface IListEntry
{
    bool IdentifiedByScan { get; set; }
    DateTime? DateAdded { get; set; }
    DateTime? DateRemoved { get; set; }
}
