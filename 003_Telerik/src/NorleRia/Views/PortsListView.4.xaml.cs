/*
 * Builds a content view whose template shows each PortsListEntry's IdentifiedByScan value as a
 * centered, read-only check box.
 */
using NorleRia.Models;
using System.IO.Compression;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Text.Json;
using VelriLio.Maui.DragDrop;
using VelriLio.Maui.EmassKit.ContentView.Models;
using VelriLio.Maui.EmassKit;
using VelriLio.Maui.EmassKit.Csv.Read;
using VelriLio.Maui.EmassKit.Json.Testing.Read;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.Json;
using VelriLio.Maui.EmassKit.Json.Cmplt.Read;
using Telerik.Maui.Controls;


namespace NorleRia.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PortsListView : ContentView
{
	public PortsListView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Each read creates a new DataTemplate, and its factory builds a fresh check box for every
	/// item it renders.
	/// </summary>
	private static DataTemplate IdentifiedByScanTemplate => new DataTemplate(() =>
	{
		// Disabled, so the box only mirrors the bound value and the user cannot toggle it.
		var checkBox = new RadCheckBox
		{
			IsEnabled = false,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center
		};
		// The path resolves against each item's binding context, and nameof keeps it matched to
		// the property name.
		checkBox.SetBinding(RadCheckBox.IsCheckedProperty, nameof(PortsListEntry.IdentifiedByScan));
		return checkBox;
	});
}
