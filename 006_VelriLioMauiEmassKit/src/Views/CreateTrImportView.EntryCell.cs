/*
 * Builds the Remove button for an entries-grid row, whose command comes from the page's view model
 * and whose parameter is the row's own item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

#nullable enable
public partial class CreateTrImportView
{
  /// <summary>The entries grid's last cell: the row's Remove button.</summary>
  private static object CreateEntryCell() => new RemoveEntryCell().LoadDataTemplate();

  private sealed partial class RemoveEntryCell
  {
    internal object LoadDataTemplate()
    {
      var removeButton = new Button
      {
        Text = "Remove",
        FontSize = 12,
        Margin = new Thickness(4, 0)
      };
      // The button's binding context is the row item, so the command is looked up on the nearest
      // ancestor whose binding context is a CreateTrImportViewModel.
      removeButton.SetBinding(
        Button.CommandProperty,
        new Binding(
          "RemoveEntryCommand",
          source: new RelativeBindingSource(
            RelativeBindingSourceMode.FindAncestorBindingContext,
            typeof(CreateTrImportViewModel))));
      // Binding to "." passes the row's binding context itself, so the command receives the entry
      // to remove.
      removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
      return removeButton;
    }
  }
}
#nullable disable
