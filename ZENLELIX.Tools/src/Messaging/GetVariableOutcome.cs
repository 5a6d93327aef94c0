namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Lists all possible outcomes of a GetVariable command in this tool kit.
    /// </summary>
    public enum GetVariableOutcome
    {
        //used to describe no problem
        VariableGotten = 1,

        //used to describe a data file transaction problem
        InvalidTableName = 2,
        /// <summary>
        /// Failure outcomes run 2 to 9; only 1 is success.
        /// </summary>
        InvalidColumnName = 3,
        CommunicationFailure = 4,
        CommunicationDisabled = 5,
        PermissionDenied = 6,
        InvalidTransNum = 7,
        InvalidSubscript = 8,
        TableDefinitionsOutofDate = 9
    }
}
