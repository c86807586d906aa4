namespace NorleRia.Localization;

/// <summary>Column names of the dashboard's summary tables, as their sort expressions name them.</summary>
public static class ColumnNames
{
    public const string Total = "Total";
    public const string AffectedHosts = "Affected Hosts";
}
