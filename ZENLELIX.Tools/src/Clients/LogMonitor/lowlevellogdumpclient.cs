using System;
using System.Collections.Generic;
using System.Security.Permissions;

using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.Errors;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.Clients.NetworkMap;

namespace ZENLELIX.Tools.Clients.LogMonitor
{
    /// <summary>
    /// Apparently, LoggerNet Application thinks that this these messages can come from the server or the device independendly.
    /// </summary>
    public class LowLevelMonClient
    {
        private NetMapDevice myDevice = null;
        /// <summary>
        /// counter for Low Level Log Transaction Number
        /// </summary>
        private uint myTranID = 999;

        public LowLevelMonClient(NetMapDevice theDevice)
        {
            myDevice = theDevice;
            myDevice.OnLowLevelLogAdviseNotification += Device_OnLowLevelLogAdviseNotification;
        }

        #region commands

        public void StartLowLevelLogMonitor(uint RecordsBack)
        {
            // A new transaction number is taken on each start and replaces the old one, so stop
            // and continue apply only to the latest monitor.
            myTranID = myDevice.GetTransNum();
            myDevice.LowLevelLogAdviseStartCmd(myTranID, LogConstants.MaxRecords, RecordsBack, true);
        }

        

        
        private void Device_OnLowLevelLogAdviseNotification(object sender, MsgTransEventArgs args)
        {
            args.msg.SetPositionToBody();

            UInt32 nextReqRec = args.msg.ReadUInt31();    //next requested record (for cycling thru a device file)
            Boolean fileDone = args.msg.ReadBool();     //flag to signal if the current file is done (for cycling thru a device file)
            UInt32 numRecords = args.msg.ReadUInt31();     //number of records in this message from the server

            List<DateTime> logStamps = new List<DateTime>();
            List<bool> serverIncoming = new List<bool>();
            int logRecLen = 0;
            List<byte[]> logRecords = new List<byte[]>();

            for (int i = 0; i < (int)numRecords; i++)
            {
                logStamps.Add(args.msg.ReadZenlelixTime());
                serverIncoming.Add(args.msg.ReadBool());
                // Each record carries its own length prefix, and exactly that many bytes are read
                // for it.
                logRecLen = (int)args.msg.ReadUInt31();
                logRecords.Add(args.msg.ReadByteArray(logRecLen));
            }

            LowLevelRecordsEventArgs logRecordEvent = new LowLevelRecordsEventArgs();
            logRecordEvent.NumRecords = numRecords;
            logRecordEvent.LogStamps = logStamps.ToArray();
            logRecordEvent.ServerIncoming = serverIncoming.ToArray();
            logRecordEvent.LogBytes = logRecords.ToArray();

            LowLevelRecords(logRecordEvent);


            myDevice.LowLevelLogAdviseContinueCmd(myTranID);
        }

        public void StopLowLevelLogMonitor()
        {
            myDevice.LowLevelLogAdviseStopCmd(myTranID);
        }


        #endregion

        #region events
        /// <summary>
        /// Event fires when the Log Advise Start response is received.
        /// </summary>
        public event EventHandler<LowLevelRecordsEventArgs> OnLowLevelRecords;

        /// <summary>
        /// Fires the LogAdviseStart Event.
        /// </summary>
        /// <param name="e">Event Parameters</param>
        protected virtual void LowLevelRecords(LowLevelRecordsEventArgs e)
        {
            // Unlike LogMonClient, the event is raised on whatever thread received the
            // notification.
            if (OnLowLevelRecords != null)
                OnLowLevelRecords(this, e);
        }

        #endregion
    }

    public class LowLevelRecordsEventArgs : EventArgs
    {
        public uint NumRecords { get; set; }
        public DateTime[] LogStamps { get; set; }
        public bool[] ServerIncoming { get; set; }
        public byte[][] LogBytes { get; set; }
    }

}
