/*
 * Deletes every row whose "Filename/Path" value matches one of the given paths, first from the
 * store's file table and then from its vulnerability table, so both tables forget the same files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NorleRia.DataStores;

namespace NorleRia.Helpers
{
    public static class FileDataRemover
    {
        public static void RemoveFiles(IEnumerable<string> filePaths, NessusDataStore store)
        {
            RemoveRowsByFile(store._dtFilesNessus, filePaths);
            RemoveRowsByFile(store._dtVulns, filePaths);
        }

        private static void RemoveRowsByFile(DataTable table, IEnumerable<string> filePaths)
        {
            // Matches are collected into a list first, so no row is deleted while the table is
            // still being enumerated.
            var rowsToDelete = table
                .AsEnumerable()
                .Where(r => filePaths.Contains(r.Field<string>("Filename/Path")))
                .ToList();

            foreach (var row in rowsToDelete)
            {
                row.Delete();
            }
        }
    }
}
