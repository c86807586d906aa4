namespace Telerik.Theming.Platform.Styles
{
    using global::Microsoft.Maui.Controls;
    using global::Microsoft.Maui.Controls.Xaml;

    public partial class AIPrompt : global::Microsoft.Maui.Controls.ResourceDictionary
    {
    }
}
