namespace VelriLio.Maui.Baseline.History;

/// <summary>
/// What an asset identifier is. Ordered strongest first: the first of a set mints the asset key.
/// </summary>
public enum IdentifierKind
{
    BiosUuid,
    MacAddress,
    CloudInstance,
    Fqdn,
    NetbiosName,
    Hostname,
    IpAddress,
}

/// <summary>Whether an identifier alone names one asset.</summary>
public enum IdentifierStrength
{
    Strong,
    Weak,
}
