using System.Data;
using System.Reflection;

namespace VelriLio.Maui.DataGridKit.Commands
{
    /// <summary>
    /// Reads a cell's value from a grid row for a given property name.
    /// Handles both CLR items (via reflection, with a type-keyed PropertyInfo cache) and
    /// ADO.NET <see cref="DataRowView"/> rows (via DataSet column indexer).
    /// </summary>
    internal static class GridCellReader
    {
        /// <summary>
        /// Returns the property name associated with a typed grid column, or null when the
        /// column is not typed or has no property name.
        /// </summary>
        internal static string? GetPropertyName(Telerik.Maui.Controls.DataGrid.DataGridColumn col)
        {
            // Only typed columns carry a property name; template and other columns return null and
            // export as empty cells.
            if (col is Telerik.Maui.Controls.DataGrid.DataGridTypedColumn tc && !string.IsNullOrWhiteSpace(tc.PropertyName))
                return tc.PropertyName;
            return null;
        }

        /// <summary>
        /// Reads a cell value. For <see cref="DataRowView"/> backing rows, delegates directly to
        /// the DataSet column indexer which is the most reliable and fastest path for ADO.NET data.
        /// For CLR objects, uses a type-keyed <see cref="PropertyInfo"/> cache to avoid repeated
        /// reflection overhead on every cell access.
        /// </summary>
        internal static object? GetCellValue(object item, Type itemType, string propName)
        {
            // --- DataRowView fast path ---
            if (item is DataRowView drv)
            {
                // An unknown column name returns null rather than letting the indexer throw.
                if (!drv.Row.Table.Columns.Contains(propName)) return null;
                
                return drv[propName];
            }

            // --- CLR object path with PropertyInfo cache ---
            var pi = GetCachedProperty(itemType, propName);
            if (pi is not null)
            {
                // Getter exceptions are swallowed so one bad cell yields an empty value instead of
                // aborting the export.
                try { return pi.GetValue(item); }
                catch { return null; }
            }

            // --- ICustomTypeDescriptor fallback (rare) ---
            if (item is System.ComponentModel.ICustomTypeDescriptor ctd)
            {
                // Matches the property name ignoring case, unlike the reflection path above, which
                // is case-sensitive.
                var desc = ctd.GetProperties().Find(propName, ignoreCase: true);
                if (desc is not null)
                {
                    try { return desc.GetValue(item); }
                    catch { return null; }
                }
            }

            // Null here is formatted as an empty cell by the CSV exporter.
            return null;
        }

        /// <summary>
        /// Returns a cached <see cref="PropertyInfo"/> for the given (type, name) pair.
        /// On a cache miss, calls <see cref="Type.GetProperty(string, BindingFlags)"/> and
        /// stores the result (including "not found") under a lock.
        /// </summary>
        private static PropertyInfo? GetCachedProperty(Type type, string name)
        {
            // Keyed by both type and name, since the same name can resolve differently on
            // different item types.
            var key = (type, name);
            // The lock is needed because the CSV is built on a background thread and several
            // exports may run at once.
            lock (_propCacheGate)
            {
                if (_propCache.TryGetValue(key, out var cached))
                    return cached;

                var pi = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                // A null result is cached too, so missing properties are not looked up again on
                // every row.
                _propCache[key] = pi;
                return pi;
            }
        }

        private static readonly Dictionary<(Type, string), PropertyInfo?> _propCache = new();
        private static readonly object _propCacheGate = new();
    }
}
