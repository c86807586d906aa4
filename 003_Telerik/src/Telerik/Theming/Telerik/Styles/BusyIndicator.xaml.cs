/*
 * Code-behind for a XAML resource dictionary that is compiled at build time.
 */
namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class BusyIndicator : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public BusyIndicator()
        {
            // Fills the dictionary from its markup; skipping this call leaves it with no entries.
            InitializeComponent();
        }
    }
}
