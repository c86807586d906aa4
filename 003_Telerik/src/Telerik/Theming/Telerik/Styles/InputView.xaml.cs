/*
 * Resource dictionary whose entries come from XAML compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InputView : ResourceDictionary
{
    public InputView()
    {
        // Fills this dictionary with its XAML-declared resources.
        InitializeComponent();
    }
}
