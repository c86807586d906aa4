namespace NorleRia.Helpers
{
    /// <summary>
    /// One CVE's exploitation-likelihood score. Both values are 0–1 fractions; display
    /// code owns the formatting (percent, and "89th" from the percentile).
    /// </summary>
    public readonly record struct EpssEntry(double Score, double Percentile);
}
