/*
 * Supplies the C# side of a partial resource dictionary whose entries come from the XAML file
 * named in its path attribute, which is compiled at build time rather than parsed at run time.
 */
namespace Telerik.Theming.Telerik.Styles;

using Microsoft.Maui.Controls;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using LinearGradientBrush = Microsoft.Maui.Controls.LinearGradientBrush;
using RadialGradientBrush = Microsoft.Maui.Controls.RadialGradientBrush;
using SolidColorBrush = Microsoft.Maui.Controls.SolidColorBrush;
using ImageSource = Microsoft.Maui.Controls.ImageSource;

[Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Telerik\\Chat.xaml")]
[Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary {
    
    /// <summary>
    /// Has no members, so it holds no state and adds no behavior to the dictionary.
    /// </summary>
    private sealed class de {
    }
}
