/*
 * Builds a resource dictionary of scheduler styles whose XAML markup is compiled ahead of time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scheduler : ResourceDictionary
    {
        public Scheduler()
        {
            // Loads the entries from the markup; without this call the dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
