namespace ZENLELIX.Tools
{
    /// <summary>
    /// Specifies the appearance of any demo message initiated by the software
    /// </summary>
    public enum DemoMessageType
    {
        /// <summary>
        /// Demo should not have a demo message
        /// </summary>
        NoShow = 0,

        /// <summary>
        /// Demo should have a demo message
        /// </summary>
        Show = 1,

        /// <summary>
        /// Demo should have at least 1 day and 1 month until the demo message is displayed.
        /// </summary>
        ShowIfNewDayOrNoDays = 2
    }
}
