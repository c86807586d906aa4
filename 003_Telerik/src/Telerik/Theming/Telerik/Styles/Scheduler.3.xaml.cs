/*
 * Defines a ResourceDictionary whose entries are declared in paired XAML markup and loaded when an
 * instance is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls.Scheduling;
using Telerik.Maui.Controls.Scheduling.ResourceViews;
using Telerik.Maui.Controls.Scheduling.Resources;
using Telerik.Maui.Controls.Scheduling.View;

#nullable disable

namespace Telerik.Theming.Telerik.Styles
{
  public partial class Scheduler : ResourceDictionary
  {
    public Scheduler()
    {
      // InitializeComponent loads the entries declared in this partial class's XAML; without this
      // call they are never added.
      this.InitializeComponent();
    }
  }
}
