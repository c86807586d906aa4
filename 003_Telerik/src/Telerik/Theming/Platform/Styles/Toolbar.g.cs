namespace Telerik.Theming.Platform.Styles
{
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;
    using Telerik.Theming;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TelerikTheming\\Styles\\Platform\\Toolbar.xaml")]
    public partial class Toolbar : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        
        public Toolbar()
        {
        }
    }
}
