#nullable enable

namespace VelriLio.Maui.EmassKit.Services;

using Models;

/// <summary>
/// One issue row as it decorates a finding in the report.
/// </summary>
/// <param name="Field">The column the issue is on, eMASS spelling.</param>
/// <param name="Message">What is wrong, and what was done about it.</param>
/// <param name="Kind">Whether the issue is an error or a warning.</param>
public sealed record PoamUpdateIssue(string Field, string Message, PoamIssueKind Kind);
