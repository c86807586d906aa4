using System.Text.Json;
using Telerik.Maui.Controls.DataGrid;
using NorleRia.Services;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView

{
private sealed partial class GroupNameComparer
{
}
}
