using Microsoft.Maui.Controls;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary { }
