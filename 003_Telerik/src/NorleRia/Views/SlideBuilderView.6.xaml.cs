using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using NESSviewer.Core.Models;
using NESSviewer.Core.ViewModels;
using NESSviewer.Core.Services;
using VelriLio.ReportKit;

namespace NorleRia.Views;

/// <summary>
/// Visual slide template builder.
/// </summary>
public partial class SlideBuilderView : ContentView
{
}
