namespace NorleRia.Messages;

/// <summary>
/// Carries no data; receivers only learn that a default CCI list changed.
/// </summary>
public sealed record DefaultCcisChangedMessage;
