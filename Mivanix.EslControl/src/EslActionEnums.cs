namespace Mivanix.EslControl
{
    /// <summary>
    /// The actions reported by the API and checked for permissions.
    /// </summary>
    public enum ESL_ACTION
    {
        GET_SETTING,
        LINK,
        UNLINK,
        ESL_TEST,
        REFRESH_ESLS,
        SYNC_ESLS,
        BALANCE_ESLS,
        REACTIVATE_START,
        REACTIVATE_STOP,
        EBS_ADD,
        EBS_REMOVE,
        EBS_PROPERTIES,
        EBS_FIRMWARE_UPDATE,
        SET_EBS_CHANNEL,
        SET_EBS_RADIO_TO,
        SET_EBS_TAGLINE,
    }

    /// <summary>
    /// What sets off an event action.
    /// </summary>
    public enum TriggerSource
    {
        ESL,
    }

    /// <summary>
    /// The events an event action reacts to.
    /// </summary>
    public enum ActionEvent
    {
        /// <summary>A button of a label was pressed.</summary>
        LABEL_ACTION_ACTIVATED,
    }

    /// <summary>
    /// Columns of the label list used for searching and sorting.
    /// </summary>
    public enum ESL_COLUMNS
    {
        BaseName,
        Lqi,
    }
}
