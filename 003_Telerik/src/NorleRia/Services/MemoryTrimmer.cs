/*
 * Counts nested bulk-load messages and, once the depth returns to zero after a load that was not
 * software-only, runs a full compacting garbage collection after two quiet seconds. A generation
 * counter under the lock lets any later message supersede a pending trim.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using NorleRia.Messages;

namespace NorleRia.Services;

public sealed class MemoryTrimmer
{
	private static readonly TimeSpan QuietPeriod = TimeSpan.FromSeconds(2.0);
	private readonly object _gate = new object();
	private int _bulkDepth;
	private int _generation;
	private bool _scansChanged;

	public MemoryTrimmer()
	{
		WeakReferenceMessenger.Default.Register(this, delegate(object _, DataBulkLoadMessage m)
		{
			int generation;
			bool schedule;
			lock (_gate)
			{
				// An end message never drives the depth below zero.
				_bulkDepth = (m.IsActive ? (_bulkDepth + 1) : Math.Max(0, _bulkDepth - 1));
				generation = (_generation = _generation + 1);
				if (!m.SoftwareOnly)
				{
					_scansChanged = true;
				}
				// With a scan change pending, going from depth 1 to 0 schedules a trim.
				schedule = _bulkDepth == 0 && _scansChanged;
			}
			if (schedule)
			{
				_ = TrimWhenQuietAsync(generation);
			}
		});
	}

	private async Task TrimWhenQuietAsync(int generation)
	{
		try
		{
			await Task.Delay(QuietPeriod).ConfigureAwait(continueOnCapturedContext: false);
			lock (_gate)
			{
				// Any message during the delay bumped the generation, so only the newest trim
				// proceeds.
				if (generation != _generation)
				{
					return;
				}
				_scansChanged = false;
			}
			GC.Collect(2, GCCollectionMode.Aggressive, blocking: true, compacting: true);
		}
		catch
		{
		}
	}
}
