namespace Telerik.Theming.Platform.Styles {
    public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary {
    }
}
