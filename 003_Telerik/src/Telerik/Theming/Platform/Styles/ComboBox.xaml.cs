/*
 * Declares a partial ResourceDictionary marked for compiled XAML; its shown code holds only a
 * parameterless constructor with an empty body.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;
using Telerik.Maui.Controls;
namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ComboBox : ResourceDictionary
{

    public ComboBox()
    {
    }
}
