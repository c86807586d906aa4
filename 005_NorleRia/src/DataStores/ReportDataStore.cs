using System.Data;

namespace NorleRia.DataStores;

/// <summary>The tables built for reports from the scan tables: the IAVM summary, and the gate software lists are built under.</summary>
public class ReportDataStore
{
    public DataTable _dtIAVs { get; } = Helpers.IavmSummary.NewTable();

    /// <summary>One software-list build at a time.</summary>
    public SemaphoreSlim SoftwareGate { get; } = new(1, 1);
}
