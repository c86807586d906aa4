using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace VelriLio.Maui.RemediationPlan.Views;

/// <summary>
/// Dialog-style overlay for bulk updating the checked fields of every selected item.
/// </summary>
public partial class BulkUpdateView : ContentView
{
    public BulkUpdateView()
    {
        // The overlay's IsOpen follows this view's IsVisible, so toggling visibility opens the
        // dialog.
        InitializeComponent();
    }
}
