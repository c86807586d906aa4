namespace Telerik.Theming.Telerik.Styles
{
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;

    [XamlFilePath("TelerikTheming\\Styles\\Telerik\\Scheduler.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scheduler : ResourceDictionary
    {
    }
}
