/*
 * Main swatch dictionary; its constructor fills it by calling InitializeComponent.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class Main : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public Main()
    {
        this.InitializeComponent();
    }
}
