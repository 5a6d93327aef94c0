namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Results of a clock check; only WasChecked and WasSet mean the device was reached.
    /// </summary>
    public enum ClockCheckResponse
    {
        /// <summary>
        /// The clock was checked, but is still within tolerance
        /// </summary>
        WasChecked = 1,

        /// <summary>
        /// The clock was checked and LoggerNet corrected the device's clock
        /// </summary>
        WasSet = 2,

        /// <summary>
        /// Some comm failure
        /// </summary>
        CommFailure = 3,

        /// <summary>
        /// The security settings did not allow the check
        /// </summary>
        InvalidSecurity = 4,

        /// <summary>
        /// Transaction number is not unique in the host session
        /// </summary>
        InvalidTransNum = 5,

        /// <summary>
        /// Device was contacted (or attempted to contact) while comms were disabled
        /// </summary>
        CommDisabled = 6,

        /// <summary>
        /// Somebody stopped the transaction while in process
        /// </summary>
        TransAborted = 7,

        /// <summary>
        /// Device is busy with another transaction
        /// </summary>
        DeviceBusy = 8
    }
}
