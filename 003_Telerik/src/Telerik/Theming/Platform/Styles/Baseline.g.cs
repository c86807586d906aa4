namespace Telerik.Theming.Platform.Styles {
    /// <summary>
    /// Chat
    /// </summary>
    public partial class Chat : global::Microsoft.Maui.Controls.ResourceDictionary {
    }
}
