using System;
using System.Collections.Generic;

namespace NorleRia.Helpers;

/// <summary>One host line of a compliance summary — address, name, scan time, status, credential flag, identifiers and plugins.</summary>
public sealed record HostObservation(string Ip, string Name, DateTimeOffset? ScanTime, string Status,
                                     bool Good, bool Credentialed,
                                     IReadOnlyList<string> Identifiers, IReadOnlyList<string> Plugins);

/// <summary>One plugin observed in a host scan — the name and severity as recorded in the scan.</summary>
public sealed record ObservedPlugin(string Name, string Severity);
