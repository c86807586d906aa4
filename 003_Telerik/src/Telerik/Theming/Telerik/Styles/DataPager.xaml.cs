/*
 * Defines a XAML-compiled resource dictionary that fills itself with its markup-declared resources
 * when constructed.
 */
using Microsoft.Maui.Controls;

namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DataPager : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        public DataPager() {
            // Without this call the dictionary would hold no entries.
            this.InitializeComponent();
        }
    }
}
