/*
 * Dark OceanBlue swatch; each new instance fills its resources through InitializeComponent.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class OceanBlueDark : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public OceanBlueDark()
    {
        this.InitializeComponent();
    }
}
