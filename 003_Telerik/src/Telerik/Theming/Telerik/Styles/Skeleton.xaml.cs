/*
 * A MAUI resource dictionary whose XAML is compiled at build time and loaded by its constructor.
 */
namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Skeleton : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public Skeleton()
        {
            // Fills the dictionary from the paired XAML; without this call it stays empty.
            this.InitializeComponent();
        }
    }
}
