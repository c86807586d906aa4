/*
 * Lists the program's custom swatches, each pairing an id with a factory for its resource
 * dictionary. From that dictionary's app surface colour, each swatch works out whether it is dark,
 * mid-contrast or light, and which built-in theme it sits on. Lookups go by exact id.
 */
using NorleRia.Resources.Styles;

namespace NorleRia.Services
{
    /// <summary>A custom swatch: one of the program's own palettes, laid over a built-in base theme.</summary>
    public sealed class CustomSwatchInfo(string id, Func<ResourceDictionary> create)
    {
        /// <summary>
        /// Built on the first read of Dictionary and kept, so a swatch's palette is created at most
        /// once, even when only IsDark is asked.
        /// </summary>
        private readonly Lazy<ResourceDictionary> _dictionary = new(create);

        public string Id { get; } = id;
        public ResourceDictionary Dictionary => _dictionary.Value;

        // Lightness of the palette's app surface: below 0.3 dark, up to 0.6 mid-contrast.
        private float SurfaceLuminosity =>
            Dictionary.TryGetValue("RadAppSurfaceColor", out var v) && v is Color c ? c.GetLuminosity() : 1f;

        /// <summary>
        /// A palette without the surface colour counts as luminosity 1, so it is light. At 0.45 a
        /// palette is not dark but is mid-contrast, and its base is TelerikMain.
        /// </summary>
        public bool IsDark => SurfaceLuminosity < 0.3f;
        public bool IsMidContrast => !IsDark && SurfaceLuminosity < 0.6f;
        public TelerikTheme BaseTheme => IsDark ? TelerikTheme.TelerikMainDark : TelerikTheme.TelerikMain;
    }

    /// <summary>The custom swatches the theme picker offers: the 20 NorleRia palettes.</summary>
    public static class CustomSwatchManager
    {
        public static IReadOnlyList<CustomSwatchInfo> All { get; } = new CustomSwatchInfo[]
        {
            new("AmberCommand", () => new AmberCommand()), new("Antares", () => new Antares()),
            new("Aurora", () => new Aurora()), new("AzureCommand", () => new AzureCommand()),
            new("Clarity", () => new Clarity()), new("Corona", () => new Corona()),
            new("CrimsonCommand", () => new CrimsonCommand()), new("Daybreak", () => new Daybreak()),
            new("FrostGrid", () => new FrostGrid()), new("Graphite", () => new Graphite()),
            new("Halo", () => new Halo()), new("Harbor", () => new Harbor()),
            new("Helios", () => new Helios()), new("HighContrastDark", () => new HighContrastDark()),
            new("HighContrastLight", () => new HighContrastLight()), new("Nebula", () => new Nebula()),
            new("Pulsar", () => new Pulsar()), new("Singularity", () => new Singularity()),
            new("StarFleet", () => new StarFleet()), new("Umbra", () => new Umbra()),
        };

        /// <summary>
        /// Ordinal, so case must match exactly; FirstOrDefault gives null when no id matches.
        /// </summary>
        public static CustomSwatchInfo FindById(string id) =>
            All.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.Ordinal));

        public static ResourceDictionary GetDictionary(CustomSwatchInfo info) => info.Dictionary;
    }
}
