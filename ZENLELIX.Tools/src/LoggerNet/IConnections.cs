using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.TableData;
using System.Windows.Forms;

namespace ZENLELIX.Tools.LoggerNet
{
    #region IServerConnection
    /// <summary>
    /// Defines the interface for a server running as part of native LoggerNet.<br></br>
    /// <i>NOTE:  This interface is provided internally for the LoggerNet server to call methods
    /// required of a server object.</i>
    /// </summary>
    public interface IServerConnection : IConnection
    {
        /// <summary>
        /// Enables or disables administrative functions such as stopping, Starting, enabling remote clients, etc.<br></br>
        /// </summary>
        bool IsAdmin { get; set; }
    }
    #endregion

    #region IServerRunner
    /// <summary>
    /// Starts and stops the server; StartServerPaused starts it without running.
    /// </summary>
    interface IServerRunner
    {
        void StartServer();
        void StartServerPaused();
        void StopServer();

        /// <summary>
        /// Used internally to reset the port mapping of a server to the default DevCon map
        /// used by <term>StartServer</term>.
        /// </summary>
        void UseDefaultCreationMap();
    }
    #endregion
}
