/*
 * Classifies a baseline by its first non-whitespace character, after any byte order mark: '<' is
 * legacy XML, '{' is JSON, and anything else, or an empty or all-whitespace file, is Unknown.
 */
using System.Text;

namespace VelriLio.Maui.Baseline.Services;

public static class BaselineFormatDetector
{
    public static BaselineFileFormat Detect(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return Detect(stream);
    }

    public static BaselineFileFormat Detect(Stream stream)
    {
        // leaveOpen keeps the caller's stream open, but reading moves its position past what was
        // inspected.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true,
            bufferSize: -1, leaveOpen: true);

        // Skip any leading whitespace and BOM to find the first significant character.
        int ch;
        while ((ch = reader.Read()) != -1)
        {
            if (!char.IsWhiteSpace((char)ch))
            {
                return (char)ch switch
                {
                    '<' => BaselineFileFormat.LegacyXml,
                    '{' => BaselineFileFormat.Json,
                    _ => BaselineFileFormat.Unknown
                };
            }
        }

        return BaselineFileFormat.Unknown;
    }
}
