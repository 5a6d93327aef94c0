namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// TableDoesNotExist carries no definition.
    /// </summary>
    public enum ExtendedTableDefResponse
    {
        /// <summary>
        /// Table Exists
        /// </summary>
        TableExists = 1,

        /// <summary>
        /// Table does not exist
        /// </summary>
        TableDoesNotExist = 2
    }
}
