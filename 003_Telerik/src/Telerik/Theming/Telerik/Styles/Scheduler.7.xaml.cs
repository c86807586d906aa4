namespace Telerik.Theming.Telerik.Styles;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
[XamlFilePath("TelerikTheming\\Styles\\Telerik\\Scheduler.xaml")]
public partial class Scheduler : ResourceDictionary
{
}
