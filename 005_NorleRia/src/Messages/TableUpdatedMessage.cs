namespace NorleRia.Messages;

/// <summary>
/// A data table's rows or derived columns changed; <see cref="TableName"/> is the store field's name.
/// </summary>
public sealed record TableUpdatedMessage(string TableName);
