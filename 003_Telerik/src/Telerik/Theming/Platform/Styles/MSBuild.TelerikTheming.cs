using Microsoft.Maui.Controls;

namespace Telerik.Theming.Platform.Styles
{
  /// <summary>
  /// The path must match Chat.xaml's location, since the compiled XAML is tied to its source by it.
  /// </summary>
  [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\Chat.xaml")]
  [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
  public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary
  {
  }
}
