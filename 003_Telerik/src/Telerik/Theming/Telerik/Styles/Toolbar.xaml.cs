/*
 * A MAUI resource dictionary whose entries come from its paired, ahead-of-time compiled XAML
 * markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
#nullable disable
namespace Telerik.Theming.Telerik.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Toolbar : ResourceDictionary
{
  /// <summary>
  /// Construction loads the XAML-defined resources into this dictionary.
  /// </summary>
  public Toolbar() => this.InitializeComponent();
}
