/*
 * Backs a XAML resource dictionary that is compiled at build time.
 */
namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class BottomSheet : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public BottomSheet()
        {
            // Loads the entries declared in the markup; without this call the dictionary stays
            // empty.
            InitializeComponent();
        }
    }
}
