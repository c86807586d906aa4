namespace VelriLio.ReportKit.Writers;

/// <summary>Single key figure shown at the top of the report.</summary>
/// <param name="ColorHex">Optional value color (e.g. "0F766E" for success, "DC2626" for fail). Null = default ink color.</param>
public sealed record KpiFigure(string Label, string Value, string? ColorHex = null);

/// <summary>Single bar in a report chart.</summary>
/// <param name="ColorHex">Optional bar fill (e.g. red for fails, green for passes). Null = default accent color.</param>
public sealed record ChartBar(string Label, double Value, string? ColorHex = null);
