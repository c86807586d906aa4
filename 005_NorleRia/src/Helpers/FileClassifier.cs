using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using NorleRia.Enums;

namespace NorleRia.Helpers
{
    /// <summary>The outcome of sorting a mixed set of input paths by kind. Folders contribute their recursive contents.</summary>
    public sealed class ClassifiedFiles
    {
        public List<string> Nessus { get; } = new();
        public List<string> TestPlans { get; } = new();
        public List<string> Remediations { get; } = new();
        public List<string> Poams { get; } = new();

        /// <summary>Paths that exist neither as a file nor as a folder.</summary>
        public List<string> Missing { get; } = new();

        /// <summary>Existing files of a kind no Load-all slot accepts — named, not silently ignored.</summary>
        public List<string> Unsupported { get; } = new();

        /// <summary>
        /// Missing and Unsupported do not count, so a drop made up only of bad paths reports
        /// nothing to load.
        /// </summary>
        public bool Any => Nessus.Count > 0 || TestPlans.Count > 0 || Remediations.Count > 0 || Poams.Count > 0;
    }

    /// <summary>
    /// The single classifier shared by the folder-wide auto-load, the sidebar drag-and-drop and
    /// the file picker's Load-all, so dropping a folder builds exactly what picking files builds
    /// and there is one place that decides what a drop MEANS.
    /// </summary>
    public static class FileClassifier
    {
        /// <summary>
        /// One route per extension; everything else lands in Unsupported rather than
        /// being dropped without a word.
        /// </summary>
        public static ClassifiedFiles ClassifyPaths(IEnumerable<string> paths)
        {
            var result = new ClassifiedFiles();

            foreach (var path in paths)
            {
                // Null and empty entries are skipped without any record.
                if (string.IsNullOrEmpty(path))
                    continue;

                if (Directory.Exists(path))
                {
                    // Recursive, a FILE at a time with each file classified on its OWN extension and XML
                    // signature. Never selected BY extension (*.xml would grab every UDF/manifest
                    // in the set).
                    foreach (string file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
                        ClassifyFile(file, result);
                }
                else if (File.Exists(path))
                {
                    ClassifyFile(path, result);
                }
                else
                {
                    result.Missing.Add(path);
                }
            }

            return result;
        }

        private static void ClassifyFile(string file, ClassifiedFiles result)
        {
            // The extension is lowercased, so ".NESSUS" and ".Xlsx" route the same way.
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".nessus":
                    result.Nessus.Add(file);
                    break;
                case ".zip":
                    // An archive contributes only the scans extracted from it. The zip itself is
                    // never listed, not even under Unsupported.
                    result.Nessus.AddRange(ExtractNessusFromZip(file));
                    break;
                case ".tpln":
                    result.TestPlans.Add(file);
                    break;
                case ".xlsx":
                case ".xlsm":                    // POAM as a macro-enabled workbook: same reader
                    result.Poams.Add(file);
                    break;
                case ".xml":
                    // A REMEDIATION plan by content, not a guess: the source set is full of other
                    // XML (Nessus UDF, Tenable advanced-query manifests). Same signature check the
                    // Load-all picker uses, so the two routes cannot disagree.
                    if (XmlFileValidator.ValidateAndIdentify(file, out _)
                        == ReferenceFileType.RemediationPlan)
                        result.Remediations.Add(file);
                    else
                        result.Unsupported.Add(file);
                    break;
                default:
                    result.Unsupported.Add(file);
                    break;
            }
        }

        private static List<string> ExtractNessusFromZip(string zipPath)
        {
            // Every archive, nested ones included, gets its own random folder, so same-named scans
            // from different archives never overwrite each other.
            string extractPath = Path.Combine(
                Path.GetTempPath(),
                "NESSviewerTemp",
                Path.GetFileNameWithoutExtension(Path.GetRandomFileName())
            );

            Directory.CreateDirectory(extractPath);
            var extractedFiles = new List<string>();

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Extract only recognized .nessus files or nested .zip files
                        if (entry.FullName.EndsWith(".nessus", StringComparison.OrdinalIgnoreCase))
                        {
                            // Entry paths are flattened to the bare file name. A scan whose name is
                            // already taken in this archive goes into a random folder of its own.
                            string destPath = Path.Combine(extractPath, Path.GetFileName(entry.FullName));
                            if (File.Exists(destPath))
                            {
                                string subPath = Path.Combine(extractPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                                Directory.CreateDirectory(subPath);
                                destPath = Path.Combine(subPath, Path.GetFileName(entry.FullName));
                            }
                            entry.ExtractToFile(destPath, overwrite: true);
                            extractedFiles.Add(destPath);
                        }
                        else if (entry.FullName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                        {
                            // Extract nested ZIP and recursively find nessus files inside
                            string nestedZipPath = Path.Combine(extractPath, Path.GetFileName(entry.FullName));
                            entry.ExtractToFile(nestedZipPath, overwrite: true);

                            // A nested zip recurses into a folder of its own, so there is no limit
                            // on nesting depth.
                            extractedFiles.AddRange(ExtractNessusFromZip(nestedZipPath));
                        }
                    }
                }
            }
            catch
            {
                // Unreadable archive: keep whatever was extracted so far
            }

            return extractedFiles;
        }
    }
}
