namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Specifies how data files, which are specifies on a per table basis, should be outputted
    /// </summary>
    public enum LoggerNetCollectAreaDataFileOutputOption
    {
        /// <summary>
        /// Don't do any output
        /// </summary>
        NoOutputFile = 1,

        /// <summary>
        /// Append the data as it comes into the file
        /// </summary>
        AppendToFile = 2,

        /// <summary>
        /// Destroy the file when the first record comes in and start anew
        /// </summary>
        OverwriteFile = 3,

        /// <summary>
        /// Create a unqiue file namespace each time this command is sent,
        /// therefore this option can be used for cases where the datafile
        /// doesn't have a persistent or unique namespace already established.
        /// </summary>
        CreateUniqueFile = 4
    }
}
