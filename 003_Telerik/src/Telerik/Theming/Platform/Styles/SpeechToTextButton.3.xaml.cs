using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Compiled XAML makes markup errors fail at build time, not at runtime.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeechToTextButton : Microsoft.Maui.Controls.ResourceDictionary 
    { 
    }
}
