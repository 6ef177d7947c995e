namespace Mivanix.EslControl
{
    /// <summary>The columns of the label list that can be searched and sorted.</summary>
    public enum ESL_COLUMNS
    {
        MAC,
        Variant,
        BaseName,
        Status,
        Lqi,
        Battery,
        ImageId,
        Version,
        LastPoll
    }
}
