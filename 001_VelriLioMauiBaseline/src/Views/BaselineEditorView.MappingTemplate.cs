/*
 * Builds each Excel field mapping row as a label above a picker, with the options, selection and
 * label text bound to that row's mapping view model.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
	private static DataTemplate CreateExcelFieldMappingTemplate()
	{
		return new DataTemplate(() =>
		{
			var label = new Label();
			label.SetBinding(Label.TextProperty, static (ExcelFieldMappingViewModel mapping) => mapping.Label);

			var picker = new Picker();
			picker.SetBinding(Picker.ItemsSourceProperty, static (ExcelFieldMappingViewModel mapping) => mapping.Options);
			// The picker's SelectedItem binds two-way by default, so a user's choice writes back
			// to SelectedOption.
			picker.SetBinding(Picker.SelectedItemProperty, static (ExcelFieldMappingViewModel mapping) => mapping.SelectedOption);

			return new VerticalStackLayout
			{
				Children = { label, picker }
			};
		});
	}
}
