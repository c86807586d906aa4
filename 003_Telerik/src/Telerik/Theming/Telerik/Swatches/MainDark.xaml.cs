/*
 * Dark counterpart of Main, filled the same way through InitializeComponent when constructed.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class MainDark : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public MainDark()
    {
        this.InitializeComponent();
    }
}
