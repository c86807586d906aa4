/*
 * Loads a plan by its extension. A .xml file is read through ReadXml and gets the same path with
 * .json as its save path, while any other file is read as JSON and saves back to itself. Saves
 * write indented JSON to a .tmp file beside the target, then move it over the target. IO, access,
 * JSON and XML errors come out as RemediationPlanFileException with the file name prefixed; other
 * exceptions pass through unchanged.
 */
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using VelriLio.Maui.RemediationPlan.Models;

namespace VelriLio.Maui.RemediationPlan.Services;

/// <summary>
/// Plans are the plain JSON of <see cref="RemediationPlanDocument"/>. A legacy .xml plan is read
/// (each element holding a VulnId element is an item, its child elements named as the item's
/// fields) and saved as a .json file beside it.
/// </summary>
public sealed class RemediationPlanFileService : IRemediationPlanFileService
{
    /// <summary>
    /// Shared by load, save and new plans: output is indented, and names are matched ignoring case
    /// on read, so "vulnId" fills VulnId.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Found once by reflection. ReadXml fills each of these from the child element with the same
    /// name, so a new string property on RemediationItem is read from XML with no change here.
    /// LastUpdatedUtc is not a string and is parsed separately.
    /// </summary>
    private static readonly PropertyInfo[] TextFields = typeof(RemediationItem).GetProperties()
        .Where(p => p.PropertyType == typeof(string) && p.CanWrite).ToArray();

    public async Task<RemediationPlanLoadResult> LoadAsync(string path)
    {
        try
        {
            // Example: plan.XML is read from plan.XML, reports plan.json as its save path, and
            // sets IsLegacyXml to true.
            if (string.Equals(Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
                return new RemediationPlanLoadResult(ReadXml(XDocument.Load(path)), path, Path.ChangeExtension(path, ".json"), true);

            await using var stream = File.OpenRead(path);
            // A file holding only the JSON literal null deserializes to null and is reported as a
            // failed load.
            var document = await JsonSerializer.DeserializeAsync<RemediationPlanDocument>(stream, Json)
                ?? throw new JsonException("The file holds no plan.");
            return new RemediationPlanLoadResult(document, path, path, false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or System.Xml.XmlException)
        {
            throw new RemediationPlanFileException($"{Path.GetFileName(path)}: {ex.Message}", ex);
        }
    }

    public async Task SaveAsync(RemediationPlanDocument document, string savePath)
    {
        try
        {
            // Written beside the target first, so a failed write never leaves half a plan.
            var temp = savePath + ".tmp";
            await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(document, Json));
            File.Move(temp, savePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new RemediationPlanFileException($"{Path.GetFileName(savePath)}: {ex.Message}", ex);
        }
    }

    public string SerializeNew(string planName) =>
        JsonSerializer.Serialize(new RemediationPlanDocument { PlanName = planName, ModifiedUtc = DateTimeOffset.UtcNow }, Json);

    private static RemediationPlanDocument ReadXml(XDocument xml)
    {
        var root = xml.Root ?? throw new System.Xml.XmlException("The file has no root element.");
        var document = new RemediationPlanDocument
        {
            PlanName = (string?)root.Attribute("PlanName") ?? (string?)root.Element("PlanName") ?? "",
        };
        // Items are found at any depth. A missing field element gives an empty string, and every
        // value is trimmed.
        foreach (var element in root.Descendants().Where(e => e.Element("VulnId") is not null))
        {
            var item = new RemediationItem();
            foreach (var field in TextFields)
                field.SetValue(item, ((string?)element.Element(field.Name))?.Trim() ?? "");
            if (DateTimeOffset.TryParse((string?)element.Element("LastUpdatedUtc"), out var updated)) item.LastUpdatedUtc = updated;
            document.Items.Add(item);
        }
        return document;
    }
}
