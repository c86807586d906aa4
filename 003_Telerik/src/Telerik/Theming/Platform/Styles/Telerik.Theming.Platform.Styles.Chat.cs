namespace Telerik.Theming.Platform.Styles
{
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Controls.Xaml;
    using Microsoft.Maui.Graphics;
    using Maui.MaterialFrame;
    using Telerik.Maui.Controls;
    using CommunityToolkit.Maui;
    using CommunityToolkit.Maui.Behaviors;
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    [XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
    public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary
    {
    }
}
