/*
 * Carries the Table that an event concerns to its handlers.
 */
using System;

namespace ZENLELIX.Tools.TableData
{
    public class TableEventArgs : EventArgs
    {
        public Table MyTable;

        public TableEventArgs(Table table)
        {
            MyTable = table;
        }
    }
}
