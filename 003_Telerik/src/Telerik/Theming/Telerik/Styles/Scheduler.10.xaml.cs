/*
 * Partial ResourceDictionary whose markup at the given XAML path is compiled, with a nested class
 * that has an empty constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlFilePath("TelerikTheming\\Styles\\Telerik\\Scheduler.xaml")]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Scheduler : ResourceDictionary
{
    private sealed partial class gn
    {
        public gn()
        {
        }
    }
}
