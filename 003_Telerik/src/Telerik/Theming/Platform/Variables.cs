// The Platform family's swatches and shared variables, which TelerikThemeResources merges for the
// Platform themes. Their XAML is not in the repo; ThemeService maps the Platform themes onto the
// Telerik Main swatches, which carry the colours.
namespace Telerik.Theming.Platform
{
    public partial class Variables : ResourceDictionary { }
}

namespace Telerik.Theming.Platform.Swatches
{
    public partial class Light : ResourceDictionary { }

    public partial class Dark : ResourceDictionary { }
}
