namespace VelriLio.Maui.Baseline.History;

/// <summary>
/// The three values that identify one scan file and let two scan files be compared.
/// </summary>
public readonly record struct ScanIdentity(string ScanId, string ContentHash, string SessionFingerprint);
