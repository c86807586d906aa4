/*
 * A compiled-XAML resource dictionary whose constructor fills it from its XAML markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public  partial class SpeechToTextButton : ResourceDictionary
{
  public SpeechToTextButton()
  {
    // Without this call, the dictionary stays empty.
    InitializeComponent();
  }
}
