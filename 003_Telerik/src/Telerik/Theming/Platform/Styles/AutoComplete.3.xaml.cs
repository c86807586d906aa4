using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Platform.Styles
{
    /// <summary>
    /// Contains the platform styling definitions for the AutoComplete control in the XAML format.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoComplete : ResourceDictionary { }
}
