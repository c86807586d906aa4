using System.Xml;
using NorleRia.Enums;

namespace NorleRia.Helpers;

/// <summary>Identifies an XML file by its root element, without loading the whole document.</summary>
public static class XmlFileValidator
{
    /// <summary>The file's kind; <paramref name="error"/> says why it is Unknown when it can't be read.</summary>
    public static ReferenceFileType ValidateAndIdentify(string path, out string? error)
    {
        error = null;
        try
        {
            using var reader = XmlReader.Create(path, new XmlReaderSettings
                { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreComments = true });
            reader.MoveToContent();
            string root = reader.LocalName;
            if (root.StartsWith("NessusClientData", StringComparison.OrdinalIgnoreCase)) return ReferenceFileType.Nessus;
            if (root.Contains("Remediation", StringComparison.OrdinalIgnoreCase)) return ReferenceFileType.RemediationPlan;
            error = $"Unrecognised root element <{root}>.";
        }
        catch (Exception ex) when (ex is XmlException or IOException or UnauthorizedAccessException)
        {
            error = ex.Message;
        }
        return ReferenceFileType.Unknown;
    }
}
