using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Core;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
private sealed partial class dg
{
}
}
