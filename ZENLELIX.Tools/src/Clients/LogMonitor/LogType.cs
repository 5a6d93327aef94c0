/*
 * Numbers the three log kinds: transaction, communications and object state.
 */
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Clients.LogMonitor
{
    public enum LogType
    {
        TransactionLog = 1,
        CommunicationsLog = 2,
        ObjectStateLog = 3
    }
}
