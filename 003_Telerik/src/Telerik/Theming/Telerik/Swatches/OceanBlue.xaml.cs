/*
 * OceanBlue swatch dictionary; constructing it calls InitializeComponent to fill its resources.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class OceanBlue : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public OceanBlue()
    {
        this.InitializeComponent();
    }
}
