using System;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Messages;

namespace NorleRia.Services;

/// <summary>
/// Shared memory of which page is shown and whether a bulk load is running.
/// Registered view refreshes are pumped when the shown page changes and when
/// a bulk load ends.
/// </summary>
public sealed class ViewActivity
{
	/// <summary>
	/// Nesting count of bulk loads, guarded by the _refreshes lock for writes; BulkActive reads it
	/// with Volatile.
	/// </summary>
	int _bulkDepth;

	/// <summary>
	/// Every owner, held weakly (<see cref="Create"/>). Pruned on each Create —
	/// a refresh abandoned without Dispose is collected, not leaked.
	/// </summary>
	readonly List<System.WeakReference<ViewRefresh>> _refreshes = new();

	public ViewActivity()
	{
		// The messenger holds this registration weakly, so the instance must be kept alive
		// elsewhere to keep receiving messages.
		WeakReferenceMessenger.Default.Register<DataBulkLoadMessage>(this, (_, m) =>
		{
			// Software-only bulk messages neither hold views off nor resume them.
			if (m.SoftwareOnly) return;

			int depth;
			lock (_refreshes)
				depth = _bulkDepth = m.IsActive ? _bulkDepth + 1 : Math.Max(0, _bulkDepth - 1);
			// Only the outermost end resumes work; a nested end leaves the count above zero.
			if (depth == 0) // bulk just ended → resume past-due work
				PumpAll();
		});
	}

	/// <summary>
	/// The page currently shown.
	/// </summary>
	public string ShownPage { get; private set; }

	/// <summary>
	/// Whether a bulk import/clear is running right now — true between a begun and an
	/// ended <see cref="DataBulkLoadMessage"/>.
	/// </summary>
	public bool BulkActive => System.Threading.Volatile.Read(ref _bulkDepth) > 0;

	/// <summary>
	/// Records which page is shown and pumps every registered refresh.
	/// </summary>
	public void SetShownPage(string key)
	{
		// Reporting the same page again does not pump.
		if (ShownPage == key) return;
		ShownPage = key;
		PumpAll(shown: true);
	}

	/// <summary>
	/// Registers one owner's refresh and returns the per-view object.
	/// </summary>
	public ViewRefresh Create(string page, Func<System.Threading.Tasks.Task> refresh,
		Func<bool> alsoShownWhen = null, TimeSpan? settle = null)
	{
		var g = new ViewRefresh(this, page, refresh, alsoShownWhen,
			settle ?? ViewRefresh.DefaultSettle);
		lock (_refreshes)
		{
			// Dead references are pruned only here, so the list grows only between registrations.
			_refreshes.RemoveAll(w => !w.TryGetTarget(out _)); // shed dead owners
			_refreshes.Add(new(g));
		}
		return g;
	}

	void PumpAll(bool shown = false)
	{
		List<ViewRefresh> live;
		lock (_refreshes)
		{
			// Targets are copied under the lock and pumped outside it, so Pump can call back in
			// without deadlocking.
			live = new(_refreshes.Count);
			foreach (var w in _refreshes)
				if (w.TryGetTarget(out var g))
					live.Add(g);
		}
		// Pumping is always queued to the UI thread, even when called from it.
		MainThread.BeginInvokeOnMainThread(() =>
		{
			foreach (var g in live) g.Pump(shown);
		});
	}
}
