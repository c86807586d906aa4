/*
 * Declares the code-behind half of a MAUI resource dictionary whose entries are loaded from
 * compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
[XamlFilePath("TelerikTheming\\Styles\\Platform\\RichTextEditor.xaml")]
public partial class RichTextEditor : ResourceDictionary
{
    /// <summary>
    /// Nested type with no fields; its only member is an empty constructor.
    /// </summary>
    private sealed class ResourceScope
    {
        public ResourceScope()
        {
        }
    }
}
