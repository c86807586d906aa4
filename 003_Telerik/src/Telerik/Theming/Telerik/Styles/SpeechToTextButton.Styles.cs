/*
 * A MAUI resource dictionary whose XAML is compiled at build time.
 */
namespace Telerik.Theming.Telerik.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class SpeechToTextButton : global::Microsoft.Maui.Controls.ResourceDictionary
    {
		
		public SpeechToTextButton()
		{
			// Loads the XAML-defined resources into this dictionary when it is constructed.
			this.InitializeComponent();
		}
    }
}
