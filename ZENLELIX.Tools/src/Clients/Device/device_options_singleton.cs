/*
 * Keeps one shared list of com ports reported by the server. RefreshComports sends a list request
 * with a new transaction number. The reply is read in listComPortsAck, which rebuilds the
 * name-to-value dictionary and raises OnComportList. Comports gives callers a read-only view of
 * that same list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.Errors;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.LoggerNet.ServerInterface;


namespace ZENLELIX.Tools.Clients.Device
{
    public class ComportListEventArgs : EventArgs
    {
        public readonly Dictionary<string, string> comportList;
        public ComportListEventArgs(Dictionary<string, string> comportList)
        {
            this.comportList = comportList;
        }
    }

    public class DeviceOptionsSingleton : LoggerNetBase
    {
        private static DeviceOptionsSingleton _instance;
        /// <summary>
        /// The instance is created the first time this property is read. Every later read returns
        /// that same object.
        /// </summary>
        public static DeviceOptionsSingleton Instance {
            get {
                if (_instance == null)
                    _instance = new DeviceOptionsSingleton();
                return _instance;
            }
        }

        private Dictionary<string, string> comportList = new Dictionary<string, string>();

        public DeviceOptionsSingleton()
        {

        }

        /// <summary>
        /// The ReadOnlyDictionary wraps comportList without copying it, so a later refresh also
        /// changes views handed out earlier.
        /// </summary>
        public ReadOnlyDictionary<string, string> Comports { get { return new ReadOnlyDictionary<string, string>(this.comportList); } }

        // Event for handling a new com port list
        public event EventHandler<ComportListEventArgs> OnComportList;
        protected override void listComPortsAck(object sender, MsgTransRespEventArgs args)
        {
            // With no subscriber, the reply is not read at all, and the previous list is kept
            // unchanged.
            if (OnComportList != null)
            {
                // Populate the list with additional info
                comportList.Clear();
                UInt32 numListEntries = args.msg.ReadUInt31();
                for (UInt32 i = 0; i < numListEntries; i++)
                {
                    // C# evaluates arguments left to right, so the first string read is the key
                    // and the second is the value. A repeated key makes Add throw.
                    comportList.Add(args.msg.ReadAsciiString(), args.msg.ReadAsciiString());
                }

                OnComportList(this, new ComportListEventArgs(comportList));
            }
        }

        public void RefreshComports()
        {
            ListComportsCmd(GetTransNum(), true);
        }
    }
}
