using System;
using System.Collections.Generic;
using ZENLELIX.DB;
using ZENLELIX.Tools;
 
namespace alrera
{
    /// <summary>
    /// Lists database names or a table's column names and serves them as one binary table stream
    /// instead of reading records from a table.
    /// </summary>
    public class DBListQuery : DBQuery
    {
        private List<string> itemList = null;
        public DBListQueryType ListQueryType { get; private set; }
        private int numberOfRecordsRetrieved = 0;
        
        public DBListQuery(DBConnectionInstance instance, string tableName, DBListQueryType listQueryType) : base(instance, tableName)
        {
            ListQueryType = listQueryType;
        }

        public override DBTob1File MyTob1File
        {
            get
            {
                if (myTob1File == null)
                {
                    // Built from the whole itemList on first access, unless GetTob1Data has set
                    // the file of its batch.
                    myTob1File = DBTob1File.ListToTob1File(this.Query, itemList);
                }
                return myTob1File;
            }
        }

        /// <summary>
        /// Executes a query that requires a List object, so far listing the Databases in
        /// a connection or a table's columns.
        /// </summary>
        /// <returns>True on success False on fail</returns>
        public override bool ExecuteQuery()
        {
            // Only Databases and Columns fill itemList; any other type leaves it null, so
            // ExecuteQuery returns false.
            switch(ListQueryType)
            {
                case DBListQueryType.Databases:
                    itemList = MyInstance.MyDataBase.GetDatabases();
                    break;
                case DBListQueryType.Columns:
                    itemList = MyInstance.QueryCreator.GetColumns(Query);
                    break;
            }
            return itemList != null;
        }

        public override DBQueryStatus GetTob1Data(int numberOfRecords, out System.IO.MemoryStream tob1Stream)
        {
            // An empty list reports completion with no stream.
            if(itemList.Count == 0)
            {
                tob1Stream = null;
                return DBQueryStatus.QUERY_COMPLETE;
            }
            // retrieve numberOfRecords from my record list
            // if we are at the end of the record list, return the last # of records available
            int count = numberOfRecordsRetrieved + numberOfRecords;
            DBQueryStatus status = DBQueryStatus.QUERY_OK;
            if (count > itemList.Count)
            {
                // The last batch reports finished (QUERY_ONGOING is dbQueryFinished); a call after
                // it has no records left and reports finished with no results.
                count = itemList.Count;
                status = numberOfRecordsRetrieved < count ? DBQueryStatus.QUERY_ONGOING : DBQueryStatus.QUERY_COMPLETE;
            }

            var currentRecords = itemList.GetRange(numberOfRecordsRetrieved, count - numberOfRecordsRetrieved);
            numberOfRecordsRetrieved = count;
            // my Tob1File holds this batch only
            myTob1File = DBTob1File.ListToTob1File(this.Query, currentRecords);
            tob1Stream = MyTob1File.Tob1Stream;
            
            return status;
        }
    }
}
