/*
 * Pairs a table with the record count read from a data advise notice and the message that count
 * came from.
 */
using System;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.TableData;

namespace ZENLELIX.Tools.Clients.DataCollection
{
    public class DataCollectedTableEventArgs : TableEventArgs
    {
        public UInt32 numRecords;
        public ZenlelixMsg msg;

        public DataCollectedTableEventArgs(Table table, UInt32 numRecords, ZenlelixMsg msg)
            : base(table)
        {
            this.numRecords = numRecords;
            this.msg = msg;
        }

    }
}
