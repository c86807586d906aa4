using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// XAML compiled at build time; resources come from Scheduler.xaml, class body stays empty.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Scheduler.xaml")]
    public partial class Scheduler : Microsoft.Maui.Controls.ResourceDictionary
    {

    }
}
