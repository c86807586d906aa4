/*
 * Declares a partial ResourceDictionary subclass holding a nested sealed class.
 */
namespace Telerik.Theming.Platform.Styles;

public partial class SpeechToTextButton : Microsoft.Maui.Controls.ResourceDictionary {

    private sealed partial class rc {

        /// <summary>
        /// Public parameterless constructor that does no work.
        /// </summary>
        public rc() {
        }
    }
}
