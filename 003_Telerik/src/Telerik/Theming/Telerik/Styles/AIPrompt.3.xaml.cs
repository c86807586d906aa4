/*
 * Declares a nested private sealed class inside the AIPrompt resource dictionary.
 */
namespace Telerik.Theming.Telerik.Styles
{
    public partial class AIPrompt : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private sealed partial class ck
        {
            /// <summary>
            /// Parameterless and empty, so creating an instance runs no setup.
            /// </summary>
            public ck()
            {
            }
        }
    }
}
