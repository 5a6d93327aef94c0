namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Only reason code 4 is defined.
    /// </summary>
    public enum ClientSessionClosedReasons
    {
        /// <summary>
        /// Local Problem
        /// </summary>
        SesClosedNoteReasonCodeLocalProblem = 4,
    }
}
