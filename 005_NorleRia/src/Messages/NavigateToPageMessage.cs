namespace NorleRia.Messages;

/// <summary>
/// Asks the root page to show a page by its key ("Files", "Dashboard", ...), and optionally one
/// section of it.
/// </summary>
public sealed record NavigateToPageMessage(string Page, string? Section = null);
