/*
 * Purple swatch dictionary, filled by calling InitializeComponent in its constructor.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class Purple : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public Purple()
    {
        this.InitializeComponent();
    }
}
