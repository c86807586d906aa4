/*
 * Backs a panel where the user checks loaded findings or types ids, then passes the combined id
 * list to a callback. The constructor points each candidate's CheckedChanged at OnCountsChanged,
 * so checking a box or editing the typed ids refreshes the count, button text and command state.
 * Editing the search text rebuilds Shown through Refilter instead. Adding closes the panel first,
 * then awaits the add callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.RemediationPlan.ViewModels
{
    /// <summary>
    /// The add-items panel: a searchable picker over the loaded findings, with a box
    /// for typing ids that are not loaded. The chosen ids are handed to the caller.
    /// </summary>
    public sealed partial class AddItemsViewModel : ObservableObject
    {
        /// <summary>The most candidates rendered at once; search narrows the rest.</summary>
        private const int MaxShown = 300;

        private readonly IReadOnlyList<AddItemCandidate>   _all;
        private readonly Func<IReadOnlyList<string>, Task> _onAdd;
        private readonly Action                            _onClosed;

        /// <summary>
        /// The filtered candidates actually rendered, capped so a large STIG does not
        /// flood the list.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AddItemCandidate> Shown { get; } = new();

        [ObservableProperty] private string _searchText = "";
        [ObservableProperty] private string _typedIds   = "";
        [ObservableProperty] private string _shownNote  = "";

        public AddItemsViewModel(
            IReadOnlyList<AddItemCandidate> candidates,
            string                          targetFileName,
            Func<IReadOnlyList<string>, Task> onAdd,
            Action                          onClosed)
        {
            _all            = candidates;
            _onAdd          = onAdd;
            _onClosed       = onClosed;
            TargetFileName  = targetFileName;

            // Assigning replaces any earlier handler, so a candidate shared with another instance
            // reports only to the instance built last.
            foreach (var c in _all)
                c.CheckedChanged = OnCountsChanged;

            // The initial empty SearchText comes from a field initializer, which does not run the
            // change hook, so Shown is filled here.
            Refilter();
        }

        /// <summary>The file the additions will be filed under, shown in the header.</summary>
        public string TargetFileName { get; }

        public string HeaderText     => "Add items to " + TargetFileName;
        public int    AddCount       => SelectedIds().Count;
        public string AddButtonText  => AddCount switch
        {
            0  => "Add items",
            1  => "Add 1 item",
            var n => $"Add {n} items",
        };
        public bool CanAdd => AddCount > 0;

        /// <summary>
        /// AddCount, AddButtonText and CanAdd are recomputed from SelectedIds on every read, so
        /// they need explicit notifications. NotifyCanExecuteChanged makes the Add command query
        /// CanAdd again.
        /// </summary>
        private void OnCountsChanged()
        {
            OnPropertyChanged(nameof(AddCount));
            OnPropertyChanged(nameof(AddButtonText));
            OnPropertyChanged(nameof(CanAdd));
            AddCommand.NotifyCanExecuteChanged();
        }

        partial void OnSearchTextChanged(string value) => Refilter();
        partial void OnTypedIdsChanged(string value)   => OnCountsChanged();

        private void Refilter()
        {
            var query = SearchText.Trim();
            // An empty query reuses _all directly. Otherwise matching is a case-insensitive
            // substring test on id, title or severity.
            var matches = query.Length == 0
                ? _all
                : _all.Where(c => c.Id.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                  c.Title.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                  c.Severity.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();

            Shown.Clear();
            foreach (var c in matches.Take(MaxShown))
                Shown.Add(c);

            // For example, 1250 matches show the first 300 with a prompt to narrow the search.
            // Zero matches with an empty query leave the note blank.
            ShownNote = matches.Count == 0
                ? (query.Length == 0 ? "" : "No loaded finding matches \"" + query + "\". Type the ID below instead.")
                : matches.Count > MaxShown
                    ? $"Showing {MaxShown} of {matches.Count:N0}. Search to narrow the list."
                    : $"{matches.Count:N0} finding(s)";
        }

        /// <summary>Checked, addable finding ids, plus whatever is typed in the box.</summary>
        private List<string> SelectedIds()
        {
            // Items already in the plan are skipped even when checked. Search does not clear
            // checks, so checked items hidden by the current filter still count.
            var ids = _all.Where(c => c.IsChecked && c.CanAdd).Select(c => c.Id).ToList();
            foreach (var raw in TypedIds.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' },
                                               StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // Typed "V-1, v-1;V-2" yields V-1 and V-2, because duplicates are dropped ignoring
                // case. Typed ids are not checked against AlreadyInPlan.
                if (!ids.Contains(raw, StringComparer.OrdinalIgnoreCase))
                    ids.Add(raw);
            }
            return ids;
        }

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private async Task AddAsync()
        {
            var ids = SelectedIds();
            if (ids.Count == 0) return;
            // The panel closes before the add runs, so an exception from _onAdd surfaces only
            // after the panel is gone.
            _onClosed();
            await _onAdd(ids);
        }

        [RelayCommand]
        private void Cancel() => _onClosed();
    }
}
