using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services.Export;

/// <summary>
/// Describes the layout of the eMASS Hardware workbook: the header block, the
/// column headers and the data rows built from the baseline's current host data.
/// </summary>
public static class EmassHardwareExport
{
    // Header block — fixed positions.
    //   Labels are written in bold; the matching values are listed in BuildHeaderValues.
    public static IReadOnlyList<(int Row, int Col, string Label)> HeaderLabels { get; } =
    [
        (1, 0, "Date Exported:"),
        (2, 0, "Exported By:"),
        (3, 0, "Information System Owner:"),
        (4, 0, "System Name:"),
        (5, 0, "DITPR ID:"),

        (2, 6, "Office / Org:"),
        (3, 6, "POC Name:"),
        (4, 6, "POC Phone:"),
        (5, 6, "POC E-Mail:"),

        (3, 9, "Date Reviewed / Updated:"),
        (4, 9, "Reviewed / Updated By:"),
    ];

    /// <summary>
    /// Coordinates are 0-based, like HeaderLabels; each value sits right of its label (column 2, 7
    /// or 12), and CreateHardwareWorksheet skips empty values so those cells stay blank.
    /// </summary>
    public static IReadOnlyList<(int Row, int Col, string Value)> BuildHeaderValues(EmassHardwareHeader header) =>
    [
        (1, 2, header.DateExported),
        (2, 2, header.ExportedBy),
        (3, 2, header.InformationSystemOwner),
        (4, 2, header.SystemName),
        (5, 2, header.DitprId),

        (2, 7, header.OfficeOrg),
        (3, 7, header.PocName),
        (4, 7, header.PocPhone),
        (5, 7, header.PocEmail),

        (3, 12, header.DateReviewed),
        (4, 12, header.ReviewedBy),
    ];

    // Template-backed 0-based coordinates used by Telerik's CellSelection API.
    public const int ColumnHeaderRow = 6; // 1-based template row 7
    /// <summary>
    /// The first host lands on row 7, the second on row 8, and so on, directly under the column
    /// header row.
    /// </summary>
    public const int DataStartRow = 7; // 1-based template row 8

    // Template is the source of truth; do not derive these coordinates from the display order.
    public const int AssetNameCol = 2;      // C - Asset Name
    /// <summary>
    /// Each index must equal the position of its label in ColumnHeaders, because BuildRows writes
    /// cells by these indexes into an array sized from that list.
    /// </summary>
    public const int AssetIpCol = 5;        // F - Asset IP Address
    /// <summary>
    /// Written as stored in host.Info.Virtual, with no conversion to a yes/no value.
    /// </summary>
    public const int VirtualCol = 10;       // K - Virtual Asset?
    public const int ManufacturerCol = 11;  // L - Manufacturer
    public const int ModelCol = 12;         // M - Model Number
    public const int OsCol = 16;            // Q - OS/iOS/FW Version
    /// <summary>
    /// Filled from host.Info.Nsa, not from a field named for approval status.
    /// </summary>
    public const int ApprovalStatusCol = 19; // T - Approval Status

    /// <summary>
    /// Column headers in template order (A = #, B = Component Type, C = Asset Name, …).
    /// Total 21 labelled columns spanning A through U.
    /// </summary>
    public static IReadOnlyList<string> ColumnHeaders { get; } =
    [
        "#",
        "Component Type",
        "Asset Name",                    // C  - 1-based template column 3
        "Nickname",                      // D - 1-based template column 4
        "MAC Address",                   // E - 1-based template column 5
        "Asset IP Address",              // F - 1-based template column 6
        "Public Facing",                 // G - 1-based template column 7
        "Public Facing FQDN",            // H - 1-based template column 8
        "Public Facing IP Address",      // I - 1-based template column 9
        "Public Facing URL(s)",          // J - 1-based template column 10
        "Virtual Asset?",                // K - 1-based template column 11
        "Manufacturer",                  // L - 1-based template column 12
        "Model Number",                  // M - 1-based template column 13
        "Serial Number",                 // N - 1-based template column 14
        "Line Item Number",              // O - 1-based template column 15
        "National Stock Number",         // P - 1-based template column 16
        "OS/iOS/FW Version",             // Q - 1-based template column 17
        "Memory Size / Type",            // R - 1-based template column 18
        "Location (P/C/S & Building)",   // S - 1-based template column 19
        "Approval Status",               // T - 1-based template column 20
        "Critical Information System Asset?", // U - 1-based template column 21
    ];

    /// <summary>
    /// Builds data rows for the hardware workbook. Keeps one computing host per asset
    /// name and fills only confirmed columns.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<string>> BuildRows(BaselineDocument document)
    {
        // Only hosts whose AssetType is exactly "Computing" (case-sensitive) are kept. Duplicate
        // names keep the first host in document order, and rows come out sorted ordinally by name,
        // so "B" sorts before "a".
        IReadOnlyList<BaselineHost> hosts = document.Hosts
            .Where(h => h.Info.AssetType == "Computing")
            .GroupBy(h => h.Name, StringComparer.Ordinal)
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => g.First())
            .ToList();

        // An empty result yields no data rows; the header block and column headers are still
        // written.
        var rows = new List<IReadOnlyList<string>>();
        foreach (BaselineHost host in hosts)
        {
            // Every row is as wide as ColumnHeaders (21 cells), and all but the seven mapped
            // columns stay empty.
            var cells = new string[ColumnHeaders.Count];
            Array.Fill(cells, string.Empty);

            cells[AssetNameCol] = host.Name;
            cells[AssetIpCol] = host.Info.Ip;
            cells[VirtualCol] = host.Info.Virtual;
            cells[ManufacturerCol] = host.Info.Manufacturer;
            cells[ModelCol] = host.Info.Model;
            cells[OsCol] = host.Info.Os;
            cells[ApprovalStatusCol] = host.Info.Nsa;

            rows.Add(cells);
        }

        return rows;
    }

}
