namespace ZENLELIX.Tools
{
    /// <summary>
    /// Inter Process Communication Window State used to tell the remote client/server what to do with the window.
    /// </summary>
    public enum IPCWindowState
    {
        /// <summary>
        /// Window action requested of the other process.
        /// </summary>
        Hide = 0,
        Restore = 1,
        Show = 2
    }
}
