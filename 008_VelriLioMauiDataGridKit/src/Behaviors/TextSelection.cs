namespace VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// Lets the user take a label's text: an enabled label gets a "Copy" context menu that puts its
/// text on the clipboard.
/// </summary>
public static class TextSelection
{
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.CreateAttached(
        "IsEnabled", typeof(bool), typeof(TextSelection), false, propertyChanged: OnIsEnabledChanged);

    public static bool GetIsEnabled(BindableObject view) => (bool)view.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(BindableObject view, bool value) => view.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not Label label)
            return;
        if (!(bool)newValue)
        {
            FlyoutBase.SetContextFlyout(label, null);
            return;
        }
        var copy = new MenuFlyoutItem { Text = "Copy" };
        copy.Clicked += async (_, _) => await Clipboard.Default.SetTextAsync(label.Text);
        FlyoutBase.SetContextFlyout(label, new MenuFlyout { copy });
    }
}
