namespace VelriLio.ReportKit.Writers;

// Values only — colors/styling are the writer's concern.

/// <summary>One figure in a dashboard KPI band.</summary>
public sealed record KpiFigure(string Label, string Value, string? ColorHex = null);

/// <summary>One bar of a dashboard chart.</summary>
public sealed record ChartBar(string Label, double Value, string? ColorHex = null);
