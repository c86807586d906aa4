namespace NorleRia.Services
{
    /// <summary>How a <see cref="PoamRuleValue"/> is typed and checked: a comma list, a risk level or a whole number.</summary>
    public enum PoamRuleValueKind
    {
        List,
        Rating,
        Number,
    }
}
