/*
 * Defines the four POA&M report template names as string constants and gathers them into one
 * read-only list.
 */
namespace VelriLio.Maui.EmassKit.Models;

/// <summary>
/// The POA&amp;M report template variants.
/// </summary>
public static class PoamReportTemplates
{
    public const string Navy = "Navy";
    public const string AirForce = "Air Force";
    public const string Army = "Army";
    public const string ArmyFinancials = "Army with Financials";

    /// <summary>
    /// Lists the four constants in declaration order; a new template constant appears here only if
    /// added explicitly.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Navy, AirForce, Army, ArmyFinancials];
}
