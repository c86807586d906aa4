using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelriLio.Maui.RemediationPlan.ViewModels
{
    /// <summary>
    /// One finding that could be added to the plan: its id plus the metadata shown
    /// for it. The title can be empty when only the id is known.
    /// </summary>
    public sealed partial class AddItemCandidate : ObservableObject
    {
        /// <summary>
        /// Title and severity must not be null, since the panel's search calls Contains on both;
        /// pass empty strings when unknown.
        /// </summary>
        public AddItemCandidate(string id, string title, string severity, bool alreadyInPlan)
        {
            Id             = id;
            Title          = title;
            Severity       = severity;
            AlreadyInPlan  = alreadyInPlan;
        }

        public string Id { get; }
        public string Title { get; }
        public string Severity { get; }

        /// <summary>True when the item is already part of the plan and cannot be added again.</summary>
        public bool AlreadyInPlan { get; }

        /// <summary>True when the item is eligible to add, which drives its enabled state in the list.</summary>
        public bool CanAdd => !AlreadyInPlan;

        /// <summary>The secondary line: the severity, or a note when the item is already present.</summary>
        public string Detail => AlreadyInPlan
            ? (string.IsNullOrEmpty(Severity) ? "Already in this plan" : Severity + " - already in this plan")
            : Severity;

        /// <summary>
        /// Can still be set on already-present items, but the selection ignores those, so checking
        /// one never adds it.
        /// </summary>
        [ObservableProperty] private bool _isChecked;

        /// <summary>Invoked when the check changes, so the count can follow the selection.</summary>
        internal Action?   CheckedChanged;

        /// <summary>
        /// Runs after the new value is stored, so the handler counts the current selection.
        /// </summary>
        partial void OnIsCheckedChanged(bool value) => CheckedChanged?.Invoke();
    }
}
