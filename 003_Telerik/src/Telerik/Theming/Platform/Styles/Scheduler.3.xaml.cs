using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls;
using Telerik.Theming;

namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Compiled ahead of time, so XAML errors surface at build rather than load.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Scheduler.xaml")]
    public partial class Scheduler : ResourceDictionary
    {
    }
}
