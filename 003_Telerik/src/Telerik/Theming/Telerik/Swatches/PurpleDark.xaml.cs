/*
 * Dark Purple swatch; its constructor calls InitializeComponent to fill the dictionary.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class PurpleDark : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public PurpleDark()
    {
        this.InitializeComponent();
    }
}
