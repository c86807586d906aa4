/*
 * Memberless sealed record, so any two instances compare equal by value.
 */
namespace NorleRia.Messages;

public sealed record CciChangedMessage;
