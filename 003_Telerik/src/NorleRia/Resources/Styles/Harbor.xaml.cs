/*
 * Code-behind for a MAUI resource dictionary defined in XAML markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace NorleRia.Resources.Styles;

public partial class Harbor : ResourceDictionary
{
    public Harbor()
    {
        // Loads the entries declared in the XAML into this dictionary.
        InitializeComponent();
    }

}
