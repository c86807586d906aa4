using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Storage;
using VelriLio.Maui.DataGridKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using System.Text.Json;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
}
