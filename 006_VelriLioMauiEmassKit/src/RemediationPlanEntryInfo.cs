/*
 * Holds one remediation plan entry as an immutable record of twelve string values.
 */
namespace VelriLio.Maui.EmassKit;
/// <summary>
/// Being a record class, entries with identical strings compare equal by value.
/// </summary>
public sealed record class RemediationPlanEntryInfo(
    string VulnId,
    string Status,
    string Action,
    string Category,
    string AssignedTo,
    string Poc,
    string Ecd,
    string CompletedDate,
    string Mitigation,
    string Details,
    string Comments,
    string FileName);
