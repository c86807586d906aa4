namespace NorleRia.Messages;

/// <summary>
/// Carries no data; receivers only learn that a business-rule option changed.
/// </summary>
public sealed record BusinessRulesChangedMessage;
