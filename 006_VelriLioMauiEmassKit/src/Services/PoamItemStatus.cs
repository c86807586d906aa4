using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The <c>POA&amp;M Item Status</c> value a rule's open finding maps to: eMASS's one open state.
/// The other values of <see cref="Models.PoamUpdateItem.PoamStatusOptions"/> are not open.
/// </summary>
public static class PoamItemStatus
{
    /// <summary>
    /// The only status IsOpen treats as open.
    /// </summary>
    public const string Ongoing = "Ongoing";

    /// <summary>
    /// Every status eMASS accepts on a POA&amp;M export. Owned by <see cref="PoamUpdateItem"/>.
    /// </summary>
    public static IReadOnlyList<string> Values => PoamUpdateItem.PoamStatusOptions;

    /// <summary>
    /// Trims and ignores case, so " ongoing " is open. Null, blank or any other value is not.
    /// </summary>
    public static bool IsOpen(string? status) => string.Equals(status?.Trim(), Ongoing, StringComparison.OrdinalIgnoreCase);

    public static bool IsOpen(PoamItem item) => IsOpen(item.PoamStatus);

    public static bool IsOpen(PoamUpdateItem item) => IsOpen(item.PoamStatus);

    /// <summary>True when <paramref name="status"/> is a value eMASS accepts; <c>false</c> for a blank or unknown value.</summary>
    public static bool IsKnown(string? status) => !string.IsNullOrWhiteSpace(status)
        && Values.Contains(status.Trim(), StringComparer.OrdinalIgnoreCase);
}
