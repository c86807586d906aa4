/*
 * Code-behind for a resource dictionary whose XAML markup is compiled at build time.
 */
namespace Telerik.Theming.Platform.Styles {
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Skeleton : Microsoft.Maui.Controls.ResourceDictionary {
        
        public Skeleton() {
            // Populates the dictionary from its XAML; without this call it stays empty.
            this.InitializeComponent();
        }
    }
}
