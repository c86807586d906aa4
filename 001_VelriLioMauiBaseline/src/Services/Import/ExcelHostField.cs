namespace VelriLio.Maui.Baseline.Services.Import;

/// <summary>A host field a spreadsheet column can be mapped to.</summary>
public enum ExcelHostField
{
    Hostname,
    Ip,
    Mac,
    Fqdn,
    Os,
    AssetType,
    Manufacturer,
    Model,
    Firmware,
    Location,
    Comment,
}
