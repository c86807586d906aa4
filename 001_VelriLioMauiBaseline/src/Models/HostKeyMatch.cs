using System;
using System.Collections.Generic;

namespace VelriLio.Maui.Baseline.Models;

/// <summary>
/// Result of a host-key lookup.
/// <c>Match</c> null means no single match; colliding entries are reported in
/// <c>Ambiguous</c>, and <c>Key</c> holds the key that was looked up.
/// </summary>
public sealed record HostKeyMatch<T>(
    T? Match,
    IReadOnlyList<T> Ambiguous,
    string Key)
    where T : class
{
    /// <summary>
    /// Shared empty result: no match, no collisions, empty key. Record equality compares the list
    /// by reference, not by contents.
    /// </summary>
    public static readonly HostKeyMatch<T> None = new(null, Array.Empty<T>(), "");
}
