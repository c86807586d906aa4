/*
 * Code-behind whose constructor fills this resource dictionary from its paired XAML markup.
 */
namespace Telerik.Theming.Telerik.Styles;

public partial class Buttons : ResourceDictionary
{
    public Buttons ()
    {
        // Without this call the dictionary stays empty.
        this.InitializeComponent();
    }
}
