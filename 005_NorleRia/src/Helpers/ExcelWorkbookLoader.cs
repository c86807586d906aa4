using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using System.Threading.Tasks;
using Telerik.Documents.Spreadsheet.Model; // For Workbook
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx; // For XlsxFormatProvider

namespace NorleRia.Helpers
{
    /// <summary>
    /// POAM workbook opener for the Telerik spreadsheet view, which binds a `Workbook`.
    /// </summary>
    public static class ExcelWorkbookLoader
    {
        public static async Task<Workbook> LoadWorkbookAsync(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Excel file not found.", filePath);

            // The task result is null rather than an exception when reading or importing fails.
            // Only a missing file throws, and it throws before the task starts.
            return await Task.Run(() =>
            {
                try
                {
                    // Read file bytes and strip dataValidation XML so the provider doesn't throw NullReference
                    byte[] fileBytes;
                    // FileShare.ReadWrite lets a workbook that is still open in a spreadsheet
                    // program be read.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var ms = new MemoryStream())
                    {
                        fs.CopyTo(ms);
                        fileBytes = ms.ToArray();
                    }

                    fileBytes = StripDataValidations(fileBytes);

                    var xlsxFormatProvider = new XlsxFormatProvider();

                    // Import the stripped bytes
                    var workbook = xlsxFormatProvider.Import(fileBytes);

                    // Telerik worksheet protection makes cells read-only; clear protection on all sheets
                    foreach (var ws in workbook.Worksheets)
                    {
                        // Unprotect may throw when the sheet's password is different. That sheet
                        // then stays protected and the other sheets are still processed.
                        try { ws.Unprotect("telerik"); } catch { }
                    }

                    return workbook;
                }
                catch (IOException)
                {
                    // File locked or unreadable
                }
                catch (Exception)
                {
                }

                return null; // Return null if there's an error
            });
        }

        /// <summary>
        /// Remove every dataValidation element from sheet XML. Cosmetic for display, and the
        /// Telerik provider throws NullReference on some validation shapes. XLSM macros ride
        /// in xl/vbaProject.bin, untouched. Any ZIP failure returns the INPUT unchanged.
        /// </summary>
        private static byte[] StripDataValidations(byte[] input)
        {
            try
            {
                // The input is copied into an expandable stream because Update mode needs one that
                // is seekable and writable. The original array stays intact for the fallback.
                using var src = new MemoryStream();
                src.Write(input, 0, input.Length);
                src.Position = 0;

                bool changed = false;
                // leaveOpen is true so src outlives the archive. The archive writes its changes to
                // src when it is disposed, which happens before ToArray.
                using (var zip = new ZipArchive(src, ZipArchiveMode.Update, true))
                {
                    foreach (var entry in zip.Entries
                                 .Where(e => e.FullName.StartsWith("xl/worksheets/", StringComparison.OrdinalIgnoreCase)
                                          && e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                                 .ToList())
                    {
                        XDocument doc;
                        using (var s = entry.Open()) doc = XDocument.Load(s);

                        // The match is on the local name only, so the elements are removed
                        // whatever their namespace prefix.
                        var dvs = doc.Descendants().Where(x => x.Name.LocalName == "dataValidations"
                                                            || x.Name.LocalName == "dataValidation").ToList();
                        if (dvs.Count == 0) continue;

                        foreach (var dv in dvs) dv.Remove();
                        changed = true;

                        // Rewrite the entry's stream in place.
                        using var output = entry.Open();
                        // The stream is truncated before saving, because the new XML is shorter
                        // and old trailing bytes would otherwise remain.
                        output.SetLength(0);
                        doc.Save(output);
                    }
                }
                // When nothing was removed, the caller gets back the very same array that was
                // passed in.
                return changed ? src.ToArray() : input;
            }
            catch (Exception)
            {
                return input; // fall back to the original bytes — never block loading
            }
        }
    }
}
