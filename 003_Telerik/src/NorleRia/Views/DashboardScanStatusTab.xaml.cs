using NorleRia.ViewModels;

namespace NorleRia.Views;

/// <summary>
/// Scan Status tab of the dashboard.
/// </summary>
public partial class DashboardScanStatusTab : ContentView
{
    /// <summary>
    /// Card-tap filter predicate.
    /// </summary>
    private sealed class ScanStatusCardFilter : global::Telerik.Maui.Controls.Data.IFilter
    {
        string _key;
        
        public ScanStatusCardFilter(string key) => _key = key;
        
        public bool PassesFilter(object item)
        {
            // Items that are not DataRowView rows always pass, so only table rows are filtered.
            if (item is not global::System.Data.DataRowView drv) return true;
            var table = drv.Row.Table;
            var credField = table.Columns.Contains("Credentialed Scan") ? (drv["Credentialed Scan"]?.ToString() ?? string.Empty) : string.Empty;
            // Only leading whitespace is trimmed, so "  Good" counts as good. A missing column or
            // null cell gives an empty status, which is neither good nor bad and lands under
            // "Other".
            var statusField = (table.Columns.Contains("Scan Status") ? (drv["Scan Status"]?.ToString() ?? string.Empty) : string.Empty).TrimStart();
            // A missing column or null cell is treated as not credentialed.
            bool isTrue = string.Equals(credField.Trim(), "true", global::System.StringComparison.OrdinalIgnoreCase);
            bool isGood = statusField.StartsWith("Good", global::System.StringComparison.OrdinalIgnoreCase);
            bool isBad = statusField.StartsWith("Bad", global::System.StringComparison.OrdinalIgnoreCase);
            // An unrecognized key passes every row, leaving the grid unfiltered.
            return _key switch
            {
                "Credentialed" => isTrue,
                "NonCredentialed" => !isTrue,
                "Good" => isGood,
                "Bad" => isBad,
                "Other" => !isGood && !isBad,
                _ => true,
            };
        }
    }
}
