namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// A labelled action offered by a chooser popup.
/// </summary>
internal sealed record ChooserPopupAction(string Label, Action Handler);
