/*
 * Wraps a MAUI resource dictionary defined in paired XAML, compiled at build time, as a class.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InputView : ResourceDictionary
{
    public InputView()
    {
        // Loads the resources declared in the paired XAML markup.
        InitializeComponent();
    }
}
