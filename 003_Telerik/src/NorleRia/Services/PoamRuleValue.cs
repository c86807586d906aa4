/*
 * Immutable record pairing a rule's text and label with an optional string predicate.
 */
using System;

namespace NorleRia.Services
{
    /// <summary>
    /// Apply may be null, leaving no predicate to run.
    /// </summary>
    public sealed record PoamRuleValue(
        string Key,
        string Rule,
        string Label,
        PoamRuleValueKind Kind,
        string Default,
        Func<string, bool>? Apply);
}
