/*
 * Partial ResourceDictionary whose XAML half is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Toolbar : ResourceDictionary
{
    /// <summary>
    /// Private and memberless, so only code within Toolbar can reach it.
    /// </summary>
    private sealed class ToolbarScope
    {
    }
}
