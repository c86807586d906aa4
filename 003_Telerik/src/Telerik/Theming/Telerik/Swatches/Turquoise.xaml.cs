/*
 * A MAUI resource dictionary whose entries come from its paired XAML markup.
 */
#pragma warning disable
namespace Telerik.Theming.Telerik.Swatches;

public partial class Turquoise : global::Microsoft.Maui.Controls.ResourceDictionary
{
    
    public Turquoise()
    {
        // Loads the resources declared in the XAML into this dictionary.
        this.InitializeComponent();
    }
}
