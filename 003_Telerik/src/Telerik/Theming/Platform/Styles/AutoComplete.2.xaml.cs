/*
 * Resource dictionary filled from its paired XAML, which is compiled at build time instead of
 * parsed at runtime.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls.Primitives;

namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoComplete : ResourceDictionary
    {
        public AutoComplete()
        {
            // Loads the XAML-defined resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
