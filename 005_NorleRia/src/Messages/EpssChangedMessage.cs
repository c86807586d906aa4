/*
 * Carries no data; as a memberless record, all instances compare equal.
 */
namespace NorleRia.Messages;

public sealed record EpssChangedMessage;
