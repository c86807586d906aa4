/*
 * Declares the code side of a .NET MAUI resource dictionary named DataPager, whose styles come
 * from the XAML file at the attributed path and are compiled at build time rather than parsed at
 * runtime.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Telerik.Licensing.Runtime;
namespace Telerik.Theming.Platform.Styles{
[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("TelerikTheming\\Styles\\Platform\\DataPager.xaml")]
[global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class DataPager : global::Microsoft.Maui.Controls.ResourceDictionary {
private sealed partial class nc {
/// <summary>
/// Being private and nested, nc can only be created from inside DataPager, which can do so with new
/// nc().
/// </summary>
public nc() {
}
}
}
}
