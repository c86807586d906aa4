/*
 * Immutable value pairing display text with a URL.
 */
namespace NorleRia.Helpers
{
    public readonly record struct FieldLink(string Text, string Url);
}
