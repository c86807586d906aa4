/*
 * Turns off all warnings, then adds a private, empty nested type to the partial Chat resource
 * dictionary.
 */
#pragma warning disable

namespace Telerik.Theming.Platform.Styles {
    
    
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
        /// <summary>
        /// Has no fields and no behavior besides its empty public parameterless constructor.
        /// </summary>
        private sealed class ResourceMarker {
            public ResourceMarker() {
            }
        }
    }
}
