/*
 * Reads legacy testplan XML and builds a BaselineDocument from it. ConvertFile loads the file and
 * hands the parsed tree to Convert. Convert checks the root and copies system and test event
 * details, then builds one host per host element through ConvertHost and one exception entry per
 * exception element. Absent sections leave the new document's defaults in place, and missing
 * elements or attributes become empty strings.
 */
using System.Xml.Linq;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// Converts a legacy testplan XML document into the current
/// <see cref="BaselineDocument"/> model.
/// </summary>
public static class TplnXmlConverter
{
    public static BaselineDocument ConvertFile(string filePath)
    {
        XDocument xdoc;
        try
        {
            // Any load failure, whether from I/O or malformed XML, is rethrown as
            // BaselineFileException carrying the path, with the original as the inner exception.
            xdoc = XDocument.Load(filePath);
        }
        catch (Exception ex)
        {
            throw new BaselineFileException($"Unable to parse legacy testplan XML: {filePath}", ex);
        }

        return Convert(xdoc);
    }

    public static BaselineDocument Convert(XDocument xdoc)
    {
        var root = xdoc.Root;
        // The string converts to a name with no namespace, so a testplan root inside an XML
        // namespace is rejected.
        if (root is null || root.Name != "testplan")
        {
            throw new BaselineFileException($"Not a legacy testplan: expected <testplan> root element, found <{root?.Name}>.");
        }

        var document = new BaselineDocument();

        var systemInfo = root.Element("systeminfo");
        if (systemInfo is not null)
        {
            document.SystemInfo.SystemName = Text(systemInfo, "systemname");
            document.SystemInfo.Acronym = Text(systemInfo, "acronym");
            document.SystemInfo.EmassId = Text(systemInfo, "emassid");
            document.SystemInfo.Location = Text(systemInfo, "location");
        }

        var testEventInfo = root.Element("testeventinfo");
        if (testEventInfo is not null)
        {
            document.TestEventInfo.Sampling = Text(testEventInfo, "sampling");
        }

        // Hosts and exceptions keep their document order; a missing hosts or exceptions element
        // yields none.
        foreach (var hostElement in root.Element("hosts")?.Elements("host") ?? Enumerable.Empty<XElement>())
        {
            document.Hosts.Add(ConvertHost(hostElement));
        }

        foreach (var exceptionElement in root.Element("exceptions")?.Elements("exception") ?? Enumerable.Empty<XElement>())
        {
            document.Exceptions.Add(new ExceptionEntry
            {
                Id = Attr(exceptionElement, "id"),
                Type = Attr(exceptionElement, "type"),
                Comment = Text(exceptionElement, "comment"),
            });
        }

        return document;
    }

    private static BaselineHost ConvertHost(XElement hostElement)
    {
        var host = new BaselineHost
        {
            Name = Attr(hostElement, "name"),
        };

        var hostInfo = hostElement.Element("hostinfo");
        if (hostInfo is not null)
        {
            host.Info.Ip = Text(hostInfo, "ip");
            host.Info.Mac = Text(hostInfo, "mac");
            host.Info.Fqdn = Text(hostInfo, "fqdn");
            host.Info.TargetComment = Text(hostInfo, "targetcomment");
            host.Info.AssetType = Text(hostInfo, "assettype");
            host.Info.Os = Text(hostInfo, "os");
            host.Info.Manufacturer = Text(hostInfo, "manufacturer");
            host.Info.Model = Text(hostInfo, "model");
            host.Info.Firmware = Text(hostInfo, "firmware");
            host.Info.IaEnabled = Text(hostInfo, "iaenabled");
            host.Info.Nsa = Text(hostInfo, "nsa");
            host.Info.Virtual = Text(hostInfo, "virtual");
        }

        // Only stig elements directly under the host element are read.
        foreach (var stigElement in hostElement.Elements("stig"))
        {
            // Title is the element's full text, including any text from child elements, trimmed.
            // WebOrDb is true only for "true" in any letter case; missing or other values give
            // false.
            var stig = new StigEntry
            {
                Id = Attr(stigElement, "id"),
                Title = stigElement.Value.Trim(),
                Version = Attr(stigElement, "version"),
                Release = Attr(stigElement, "release"),
                WebOrDb = bool.TryParse(Attr(stigElement, "webordb"), out var webOrDb) && webOrDb,
                Site = Attr(stigElement, "site"),
                Instance = Attr(stigElement, "instance"),
            };

            host.Stigs.Add(stig);
        }

        return host;
    }

    /// <summary>
    /// Element text is trimmed, but attribute values from Attr are not.
    /// </summary>
    private static string Text(XElement parent, string name)
        => parent.Element(name)?.Value.Trim() ?? "";

    private static string Attr(XElement element, string name)
        => element.Attribute(name)?.Value ?? "";
}
