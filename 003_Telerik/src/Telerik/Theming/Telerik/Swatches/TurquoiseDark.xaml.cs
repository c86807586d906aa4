/*
 * TurquoiseDark swatch dictionary, its resources filled by InitializeComponent on construction.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class TurquoiseDark : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public TurquoiseDark()
    {
        this.InitializeComponent();
    }
}
