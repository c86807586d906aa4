namespace NorleRia.Helpers;

/// <summary>One FIRST EPSS record: exploit probability (<see cref="Score" />) and its global percentile rank.</summary>
public readonly record struct EpssEntry(double Score, double Percentile);
