using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;

using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.Errors;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.LoggerNet.ServerInterface;

namespace ZENLELIX.Tools.Clients.LogMonitor
{
    public class LogMonClient
    {
        /// <summary>
        /// The control's class for general services, including remote.
        /// </summary>
        public LoggerNetBase myLNBase { get; private set; }
        /// <summary>
        /// Stores the main thread in static memory so methods will be working.
        /// </summary>
        volatile SynchronizationContext MainThreadContext;
        /// <summary>
        /// The thread ID is captured in the constructor. TranLogRecords compares against it to
        /// decide whether to raise the event directly or post it.
        /// </summary>
        volatile int MainThreadID;

        /// <summary>
        /// counter for Communication Transaction Number
        /// </summary>
        private uint CommTranID = 9999;
        /// <summary>
        /// counter for Transaction Log Transaction Number
        /// </summary>
        private uint TranLogTranID = 99999;



        public LogMonClient(LoggerNetBase theLNBase)
        {
            this.myLNBase = theLNBase;
            myLNBase.OnLogAdviseNotification += new EventHandler<MsgTransEventArgs>(LNBase_OnLogAdviseNotification);
            MainThreadID = Thread.CurrentThread.ManagedThreadId;
        }

        public void ConnectToServerViaTCP()
        {
            myLNBase.ConnectToServer();
            // The context is captured on the thread that connects. If that thread has no
            // SynchronizationContext, the event is raised on the thread that got the notification.
            MainThreadContext = SynchronizationContext.Current;  
        }


        #region commands

        public void StartTransLogMonitor(uint RecordsBack)
        {
            TranLogTranID = myLNBase.GetTransNum();
            myLNBase.LogAdviseStartCmd(TranLogTranID, (uint)LogConstants.TransactionLogType, LogConstants.MaxRecords, RecordsBack, true);
        }

        public void StartCommLogMonitor(uint RecordsBack)
        {
            CommTranID = myLNBase.GetTransNum();
            myLNBase.LogAdviseStartCmd(CommTranID, (uint)LogConstants.ComLogType, LogConstants.MaxRecords, RecordsBack, true);
        }

        public void StopTransLogMonitor()
        {
            myLNBase.LogAdviseStopCmd(TranLogTranID);
        }

        public void StopCommLogMonitor()
        {
            myLNBase.LogAdviseStopCmd(CommTranID);
        }

        private void LNBase_OnLogAdviseNotification(object sender, MsgTransEventArgs args)
        {
            // The read order below must match the server's layout: the next record number, the
            // end-of-file flag, the count, and then a timestamp and ASCII text for each record.
            args.msg.SetPositionToBody();

            // Transaction log and comm log notifications both come through here, and both are
            // raised as OnTranLogRecords. The transaction number tells their LogType apart and
            // requests the next batch.
            uint TranID = args.transactionNumber;
            UInt32 nextReqRec = args.msg.ReadUInt31();    //next requested record (for cycling thru a device file)
            bool fileDone = args.msg.ReadBool();     //flag to signal if the current file is done (for cycling thru a device file)
            uint numRecords = args.msg.ReadUInt31();     //number of records in this message from the server

            List<DateTime> logStamps = new List<DateTime>();
            List<string> logRecords = new List<string>();

            for (int i = 0; i < (int)numRecords; i++)
            {
                logStamps.Add(args.msg.ReadZenlelixTime());
                logRecords.Add(args.msg.ReadAsciiString());
            }

            LogRecordsEventArgs logRecordEvent = new LogRecordsEventArgs();
            logRecordEvent.NumRecords = numRecords;
            logRecordEvent.LogStamps = logStamps.ToArray();
            logRecordEvent.LogRecords = logRecords.ToArray();
            logRecordEvent.LogType = TranID == CommTranID ? LogConstants.ComLogType : LogConstants.TransactionLogType;

            TranLogRecords(logRecordEvent);


            // The continue request goes out only after the listeners have been notified or the
            // event has been posted. Without it the server sends no more records for this
            // transaction.
            myLNBase.LogAdviseContinueCmd(TranID);
        }


        #endregion

        #region events
        /// <summary>
        /// Event fires when the Log Advise Start response is received.
        /// </summary>
        public event EventHandler<LogRecordsEventArgs> OnTranLogRecords;

        /// <summary>
        /// Fires the LogAdviseStart Event.
        /// </summary>
        /// <param name="e">Event Parameters</param>
        protected virtual void TranLogRecords(LogRecordsEventArgs e)
        {
            if (Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
                TriggerTranLogRecords(e);
            else
                MainThreadContext.Post(this.TriggerTranLogRecords, e);
        }

        private void TriggerTranLogRecords(object e)
        {
            OnTranLogRecords?.Invoke(this, (LogRecordsEventArgs)e);
        }
        #endregion
    }

    public class LogRecordsEventArgs : EventArgs
    {
        public uint NumRecords { get; set; }
        public DateTime[] LogStamps { get; set; }
        public string[] LogRecords { get; set; }
        public LogType LogType { get; set; }
    }

}
