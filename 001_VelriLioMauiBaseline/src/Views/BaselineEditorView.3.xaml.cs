/*
 * Handles an action request by running the edit command of the bound conflict editor view model.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;
namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        InitializeComponent();
    }

    private void OnSelectedActionRequested(object? sender, EventArgs e)
    {
        // A null or other binding context makes the request do nothing.
        if (BindingContext is not ConflictEditorViewModel conflicts)
            return;

        // The command runs only when CanExecute allows it.
        if (conflicts.EditConflictCommand.CanExecute(null))
        {
            conflicts.EditConflictCommand.Execute(null);
        }
    }
}
