/*
 * Has no members; being a record, every instance equals every other.
 */
namespace NorleRia.Messages;

public sealed record FindingHistoryOptionsChangedMessage;
