namespace NorleRia.Messages;

/// <summary>
/// Sent when a bulk import or clear starts (<c>true</c>) and when it ends (<c>false</c>). Views hold
/// their refreshes off in between; a software-only bulk load leaves them alone.
/// </summary>
public sealed record DataBulkLoadMessage(bool IsActive, bool SoftwareOnly = false);
