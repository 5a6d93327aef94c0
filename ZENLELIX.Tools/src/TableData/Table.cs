/*
 * Holds a table's column definitions and collected values and turns them into an ADO.NET
 * DataTable. LoadDefinitions reads column definitions from a message. It either builds the full
 * column set with RecNum and TimeStamp first, or updates existing columns by name. GetDataTable
 * then builds rows from the columns' Data dictionaries, reusing one DataTable for the table's
 * whole lifetime.
 */
using System.Collections.ObjectModel;
using System.Data;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.TableData
{
    public class Table
    {
        public GenericOrderedDictionary<string, Column> Columns { get; private set; }
        public string Name { get; private set; }
        public uint DataAdviseTransNum { get; set; }
        public long Interval { get; set; }
        public uint LastRecNum { get; set; }
        public uint LastFileMark { get; set; }
        public uint OriginalSize { get; set; }
        public uint PollTransNum { get; set; }
        public uint Size { get; private set; }

        /// <summary>
        /// Kept across calls so that GetDataTable can append to earlier rows.
        /// </summary>
        private DataTable myDataTable;

        public Table(string tableName, uint transNum)
        {
            Name = tableName;
            DataAdviseTransNum = transNum;
            Columns = new GenericOrderedDictionary<string, Column>();
            myDataTable = new DataTable(Name);
        }

        public DataTable GetDataTable(bool appendData)
        {
            myDataTable.BeginLoadData();

            if (!appendData) myDataTable.Clear();

            // The schema is built only while the DataTable has no columns, so columns added to
            // Columns later are not added to the DataTable.
            if (myDataTable.Columns.Count == 0)
            {
                foreach (Column col in Columns.Values)
                {
                    DataColumn newCol = new DataColumn(col.Name);
                    newCol.DataType = ZenlelixTypeConverter.ToType(col.DataType);
                    myDataTable.Columns.Add(newCol);
                }
            }

            if (Columns.Count == 0)
            {
                return myDataTable;
            }

            // The row count comes from the first column. Rows use keys from 0 upward, and a column
            // with no value for a key gets the default null from TryGetValue.
            for (uint j = 0; j < Columns[0].Data.Count; j++)
            {
                DataRow row = myDataTable.NewRow();

                object columnValue;
                for (int i = 0; i < Columns.Count; i++)
                {
                    Columns[i].Data.TryGetValue(j, out columnValue);
                    // Values are placed by position, which relies on the DataTable columns being
                    // in the same order as Columns.
                    row[i] = columnValue;
                }

                // A row that breaks a DataTable constraint is left out, and the loop continues
                // with the next record.
                try
                {
                    myDataTable.Rows.Add(row);
                }
                catch (ConstraintException)
                {
                    //Don't need this exception.  This occurs due to a mismatch in table definitions
                }
            }

            myDataTable.EndLoadData();
            return myDataTable;
        }

        public Column GetColumn(string columnName)
        {
            Column column;
            Columns.TryGetValue(columnName, out column);
            return column;
        }

        public void LoadDefinitions(ZenlelixMsg msg, bool extendedDefinitions)
        {
            if (extendedDefinitions)
            {
                // Extended definitions begin with the interval, the current size and the original
                // size, all before the column count.
                Interval = msg.ReadInt8();
                Size = msg.ReadUInt4();
                OriginalSize = msg.ReadUInt4();

                // RecNum and TimeStamp are added before the message's columns so that they always
                // sit at positions 0 and 1.
                Column column = new Column(Column.RECNUM, this);
                column.DataType = ZenlelixType.UInt4;
                Columns.Add(column.Name, column);						// Add "RecNum" as the 1st column

                column = new Column(Column.TIMESTAMP, this);
                column.DataType = ZenlelixType.Int8;
                Columns.Add(column.Name, column);					// Add "TimeStamp" as the 2nd column
            }
            int numColumns = msg.ReadInt4();

            for (int i = 0; i < numColumns; i++)
            {
                if (extendedDefinitions)
                {
                    // One definition may yield several columns, one per array element.
                    Collection<Column> newColumns = Column.InstanceCreator(msg);
                    foreach (Column newColumn in newColumns)
                    {
                        Columns.Add(newColumn.Name, newColumn);
                    }

                }
                else
                {
                    // name, ZenlelixType, ModifyingCmd, Units, Process, Description, numDims, !(numDims { diemsionSizes })

                    string colName = msg.ReadUnicodeString();
                    // The short form lists one column per entry. Its values only update a column
                    // already in Columns; entries with unknown names are read and then skipped.
                    ZenlelixType colType = (ZenlelixType)msg.ReadUInt31();
                    uint modifyingCmd = msg.ReadUInt31();
                    string units = msg.ReadUnicodeString();
                    string process = msg.ReadUnicodeString();
                    string description = msg.ReadUnicodeString();

                    int numDims = msg.ReadInt4();
                    // Skips the dimension sizes at 4 bytes each, so 2 dimensions move the position
                    // past 8 bytes.
                    msg.Position += numDims * 4;

                    Column column = GetColumn(colName);
                    if (column != null)
                    {
                        column.DataType = colType;
                        column.ModifyingCmd = modifyingCmd;
                        column.Units = units;
                        column.Process = process;
                        column.Description = description;
                    }
                }
            }
        }
    }
}
