/*
 * Declares a compiled XAML resource dictionary holding a nested class with an empty constructor.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary
{
private sealed partial class StyleHolder {
public StyleHolder () {
}
}
}
}
