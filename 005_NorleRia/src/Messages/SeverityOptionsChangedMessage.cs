namespace NorleRia.Messages;

/// <summary>
/// Carries no data; receivers only learn that a severity option changed.
/// </summary>
public sealed record SeverityOptionsChangedMessage;
