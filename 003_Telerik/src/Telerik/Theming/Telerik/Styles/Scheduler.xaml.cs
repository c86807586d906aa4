namespace Telerik.Theming.Telerik.Styles
{
    [Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Telerik\\Scheduler.xaml")]
    [Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Scheduler : Microsoft.Maui.Controls.ResourceDictionary
    {
    }
}
