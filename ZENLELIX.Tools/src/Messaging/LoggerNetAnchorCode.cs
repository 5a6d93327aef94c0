namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Where an item is placed relative to a target in a tree.
    /// </summary>
    public enum LoggerNetAnchorCode  
    {
        /// <summary>
        /// Use as a sibling before the target's position
        /// </summary>
        AsSiblingBefore = 0,

        /// <summary>
        /// Use as the last child of the target
        /// </summary>
        AsLastChild = 1,

        /// <summary>
        /// Use as a sibling after the target's position
        /// </summary>
        AsSiblingAfter = 2
    }
}
