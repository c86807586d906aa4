using System;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit.Controls;
using Telerik.Maui.Controls;

namespace VelriLio.Maui.Baseline.Views
{
    /// <summary>
    /// Gives one of the editor grids its empty state, swapping it with the document's status.
    ///
    /// While no Baseline is open, the grid offers to start a new Baseline or open a saved one.
    /// While one is open, the grid shows the empty state built for its own list. The template
    /// has to switch when <see cref="BaselineEditorViewModel.HasDocument"/> changes, because
    /// watching the grid's rows alone misses that.
    /// </summary>
    internal sealed class BaselineTabEmptyState
    {
        private readonly RadDataGrid _grid;
        private readonly string _whatThisTabHolds;
        private readonly Func<BaselineEditorViewModel, GridEmptyState> _buildForEmptyList;

        private BaselineEditorViewModel _viewModel;

        // The document-open state the template was last built for — so it is swapped only
        // when it must be, and never rebuilt as the grid's rows change underneath.
        private bool? _shownForDocument;

        public BaselineTabEmptyState(
            RadDataGrid grid,
            string whatThisTabHolds,
            Func<BaselineEditorViewModel, GridEmptyState> buildForEmptyList)
        {
            _grid = grid;
            _whatThisTabHolds = whatThisTabHolds;
            _buildForEmptyList = buildForEmptyList;
        }

        /// <summary>
        /// Watches <paramref name="viewModel"/>, or — called again with a new view-model —
        /// that one instead of the previous one. Calls that repeat the same view-model are
        /// ignored, which is what lets every view call it unconditionally.
        /// </summary>
        public void Attach(BaselineEditorViewModel viewModel)
        {
            if (ReferenceEquals(viewModel, _viewModel))
            {
                return;
            }

            if (_viewModel != null)
            {
                // Unhooked first so the previous view-model can no longer swap this grid's
                // template.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            _viewModel = viewModel;
            // Cleared so Apply builds a new template even when the new view-model's HasDocument
            // matches the old one's. Otherwise the grid would keep the template holding the
            // previous view-model's commands.
            _shownForDocument = null;

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            Apply();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BaselineEditorViewModel.HasDocument))
            {
                Apply();
            }
        }

        private void Apply()
        {
            var vm = _viewModel;

            // Attaching null leaves whatever template the grid already shows.
            if (vm == null)
            {
                return;
            }

            // A HasDocument notification that leaves the value unchanged keeps the current
            // template.
            if (_shownForDocument == vm.HasDocument)
            {
                return;
            }

            _shownForDocument = vm.HasDocument;

            // The template captures vm rather than the field, so its commands stay tied to the
            // view-model it was built for. That is why a later Attach must replace it.
            _grid.EmptyContentTemplate = new DataTemplate(() =>
            {
                // Read each time the grid builds the content, not only when Apply ran.
                if (!vm.HasDocument)
                {
                    return new GridEmptyState
                    {
                        Title = "No Baseline is open",
                        Message = _whatThisTabHolds + " Start a new Baseline, or open one you saved.",
                        Actions = new[]
                        {
                            // Both are the view-model's ordinary commands.
                            new GridEmptyState.EmptyStateAction("New", vm.NewCommand, true, "Start a new Baseline"),
                            new GridEmptyState.EmptyStateAction("Browse…", vm.OpenCommand, false, "Open a Baseline you saved")
                        }
                    };
                }

                return _buildForEmptyList(vm);
            });
        }
    }
}
