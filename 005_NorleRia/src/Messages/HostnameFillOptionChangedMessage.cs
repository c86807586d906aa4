namespace NorleRia.Messages;

/// <summary>
/// Carries no data; receivers only learn that a host name fill option changed.
/// </summary>
public sealed record HostnameFillOptionChangedMessage;
