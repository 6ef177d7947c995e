namespace Mivanix.EslControl
{
    /// <summary>How a label list search text must match a cell.</summary>
    public enum MatchType
    {
        CaseInsensitive,
        CaseSensitive,
        Exact
    }
}
