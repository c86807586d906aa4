namespace NorleRia.Enums;

/// <summary>What an XML file holds, by its root element.</summary>
public enum ReferenceFileType
{
    Unknown,
    Nessus,
    RemediationPlan,
}
