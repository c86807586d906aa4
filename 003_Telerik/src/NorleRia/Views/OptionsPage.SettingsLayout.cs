/*
 * Builds the options page's settings panel in code as one vertical stack of switches, text
 * entries, status labels and command buttons. Each control is bound by name to a property of the
 * OptionsViewModel it finds in its binding context. Local helpers create a control, bind it,
 * append it to the shared stack and return it, so controls appear in the order the helpers are
 * called. Binding paths come from getter lambdas through PathOf, so a renamed property breaks the
 * build rather than the binding.
 */
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using NESSviewer.Core;
using NorleRia.Services;
using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    /// <summary>
    /// No binding context is set here, so every binding stays unresolved until the returned layout
    /// gets an OptionsViewModel as its context.
    /// </summary>
    private static View CreateOptionsLayout()
    {
        var layout = new VerticalStackLayout();

        Switch AddSwitch(Expression<Func<OptionsViewModel, bool>> getter, Action<OptionsViewModel, bool> setter)
        {
            var toggle = new Switch();
            // PathOf casts the lambda body to a member access, so only a direct property read such
            // as vm => vm.X works; any other body makes the cast throw.
            toggle.SetBinding(Switch.IsToggledProperty, PathOf(getter), BindingMode.TwoWay);
            // The switch also pushes each toggle through the setter, on top of the two-way
            // binding.
            toggle.Toggled += (_, e) =>
            {
                // Toggles that happen while the context is missing or of another type are ignored
                // rather than failing.
                if (toggle.BindingContext is OptionsViewModel vm)
                {
                    setter(vm, e.Value);
                }
            };
            layout.Children.Add(toggle);
            return toggle;
        }

        Label AddStatus(Expression<Func<OptionsViewModel, string>> getter)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, PathOf(getter));
            layout.Children.Add(label);
            return label;
        }

        Entry AddEntry(Expression<Func<OptionsViewModel, string>> getter)
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, PathOf(getter), BindingMode.TwoWay);
            layout.Children.Add(entry);
            return entry;
        }

        // Binding Command lets the button follow the command's CanExecute state.
        Button AddButton(string text, Expression<Func<OptionsViewModel, IAsyncRelayCommand>> getter)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, PathOf(getter));
            layout.Children.Add(button);
            return button;
        }

        // Call order is display order, so each status label sits directly above the button that
        // updates it.
        AddSwitch(static vm => vm.GroupSeparatorAddReturn, static (vm, value) => vm.GroupSeparatorAddReturn = value);
        AddSwitch(static vm => vm.AggregateHostsFirst, static (vm, value) => vm.AggregateHostsFirst = value);
        AddSwitch(static vm => vm.ShortenFqdnHostnames, static (vm, value) => vm.ShortenFqdnHostnames = value);
        AddSwitch(static vm => vm.FillHostnamesFromBaseline, static (vm, value) => vm.FillHostnamesFromBaseline = value);
        AddSwitch(static vm => vm.FillHostDescriptionsFromBaseline, static (vm, value) => vm.FillHostDescriptionsFromBaseline = value);
        // Bound as a string, so typed text reaches the view model unchanged and unvalidated by
        // this view.
        AddEntry(static vm => vm.FindingHistoryGraceDaysText);

        AddStatus(static vm => vm.CweStatus);
        AddButton("Update CWE", static vm => vm.UpdateCweCommand);
        AddStatus(static vm => vm.CweCciStatus);
        AddButton("Update CWE-CCI", static vm => vm.UpdateCweCciCommand);
        AddStatus(static vm => vm.CciListStatus);
        AddButton("Update CCI List", static vm => vm.UpdateCciListCommand);
        AddSwitch(static vm => vm.UseCweCci, static (vm, value) => vm.UseCweCci = value);

        AddStatus(static vm => vm.KevStatus);
        AddButton("Update KEV", static vm => vm.UpdateKevCommand);
        AddStatus(static vm => vm.EpssStatus);
        AddButton("Update EPSS", static vm => vm.UpdateEpssCommand);
        AddSwitch(static vm => vm.UseEpss, static (vm, value) => vm.UseEpss = value);

        AddStatus(static vm => vm.RefDataNote);
        AddButton("Reset Reference Data", static vm => vm.ResetRefDataCommand);

        AddEntry(static vm => vm.DefaultExportLocation);
        AddButton("Browse", static vm => vm.BrowseExportLocationCommand);

        AddSwitch(static vm => vm.ShowGuidedTours, static (vm, value) => vm.ShowGuidedTours = value);
        AddSwitch(static vm => vm.ShowDebugInformation, static (vm, value) => vm.ShowDebugInformation = value);
        AddEntry(static vm => vm.EmassBaseUrl);

        return layout;
    }

    /// <summary>The view model property a getter reads, as a binding path.</summary>
    private static string PathOf<T>(Expression<Func<OptionsViewModel, T>> getter) => ((MemberExpression)getter.Body).Member.Name;
}
