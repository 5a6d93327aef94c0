/*
 * Codes for failures in logon, connection start and message handling.
 */
namespace ZENLELIX.Tools.Messaging
{
    public enum ErrorCodes
    {
        LogonFailed = 0,
        MsgRejected = 1,
        MsgNotHandled = 2,
        ConnectStartFailed = 3,
        MsgNotRead = 4
    }
}
