/*
 * Supplies the view with a MAUI DataTemplate that lays out one default-fill row. Every control
 * binds by property name to whatever item the row receives as its binding context, so the template
 * never touches the item directly.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
	/// <summary>
	/// Row template for a <see cref="DefaultFillChoice"/>: its name and value
	/// preview, plus the opt-ins for filling blank cells and replacing cells
	/// that hold a different value.
	/// </summary>
	private static DataTemplate CreateDefaultFillChoiceTemplate()
	{
		// MAUI runs this factory each time it builds a row, so no controls are shared between
		// rows.
		return new DataTemplate(() =>
		{
			var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
			nameLabel.SetBinding(Label.TextProperty, nameof(DefaultFillChoice.DisplayName));

			var previewLabel = new Label();
			previewLabel.SetBinding(Label.TextProperty, nameof(DefaultFillChoice.ValuePreview));

			var fillBlanksBox = new CheckBox();
			// TwoWay makes ticking the box write FillBlanks back to the item.
			fillBlanksBox.SetBinding(CheckBox.IsCheckedProperty, nameof(DefaultFillChoice.FillBlanks), BindingMode.TwoWay);
			// The box is disabled whenever HasBlanks is false.
			fillBlanksBox.SetBinding(VisualElement.IsEnabledProperty, nameof(DefaultFillChoice.HasBlanks));

			var blankLabel = new Label { VerticalOptions = LayoutOptions.Center };
			blankLabel.SetBinding(Label.TextProperty, nameof(DefaultFillChoice.BlankText));

			var replaceBox = new CheckBox();
			replaceBox.SetBinding(CheckBox.IsCheckedProperty, nameof(DefaultFillChoice.ReplaceExisting), BindingMode.TwoWay);
			replaceBox.SetBinding(VisualElement.IsEnabledProperty, nameof(DefaultFillChoice.HasDifferent));

			var differentLabel = new Label { VerticalOptions = LayoutOptions.Center };
			differentLabel.SetBinding(Label.TextProperty, nameof(DefaultFillChoice.DifferentText));
			// HasDifferent hides only this label; the replace box stays shown but disabled.
			differentLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DefaultFillChoice.HasDifferent));

			// Each checkbox shares a horizontal row with the label that describes it.
			return new VerticalStackLayout
			{
				Spacing = 2,
				Children =
				{
					nameLabel,
					previewLabel,
					new HorizontalStackLayout { Children = { fillBlanksBox, blankLabel } },
					new HorizontalStackLayout { Children = { replaceBox, differentLabel } }
				}
			};
		});
	}
}
