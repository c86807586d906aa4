namespace Telerik.Theming.Platform.Styles;

/// <summary>
/// Ties this empty class to its XAML file, which supplies all the style resources.
/// </summary>
[Microsoft.Maui.Controls.Xaml.XamlFilePath("TelerikTheming\\Styles\\Platform\\RichTextEditor.xaml")]
[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class RichTextEditor : Microsoft.Maui.Controls.ResourceDictionary
{
}
