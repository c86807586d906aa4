/*
 * Code-behind whose constructor builds this content view from its XAML markup.
 */
using NorleRia.ViewModels;
using NorleRia.Services;
using VelriLio.Maui.DataGridKit.Utility;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView
{
  public SlideBuilderView()
  {
    InitializeComponent();
  }
}
