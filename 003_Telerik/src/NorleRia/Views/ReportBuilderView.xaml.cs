using System.CodeDom.Compiler;
using Microsoft.Extensions.DependencyInjection;

namespace NorleRia.Views;

/// <summary>
/// Interaction logic for ReportBuilderView.xaml.
/// </summary>
public partial class ReportBuilderView : ContentView
{
    public ReportBuilderView()
    {
        this.InitializeComponent();
        // Resolution waits for Loaded because the handler and its service provider are not
        // attached during construction.
        this.Loaded += this.OnViewLoaded;
    }

    private void OnViewLoaded(object sender, EventArgs e)
    {
        // Resolve ViewModel from DI if not already set.
        if (this.BindingContext is not ViewModels.ReportBuilderViewModel)
        {
            // Handler or MauiContext can still be null at this point; the null-conditional chain
            // then skips resolution and leaves the existing binding context.
            var vm = this.Handler?.MauiContext?.Services?.GetService<ViewModels.ReportBuilderViewModel>();
            if (vm is not null)
                this.BindingContext = vm;
        }
    }
}
