/*
 * Memberless sealed record carrying no payload; any two instances are equal.
 */
namespace NorleRia.Messages;

public sealed record GuidedToursOptionChangedMessage;
