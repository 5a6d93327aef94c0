/*
 * Parses column definitions from a table-definition message and holds each column's values keyed
 * by record index. InstanceCreator reads one definition into static fields. It then returns either
 * a single column or, for an array, one column per element that lies inside the reported pieces,
 * named after the element's indexes. The static fields are shared by every call, and the protected
 * single-name constructor copies from them, so a definition must be fully read before its columns
 * are built, and calls must not overlap. ReadDataValue later decodes each value from a data
 * message according to the column's type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.TableData
{
    public class Column
    {
        /// <summary>
        /// Values keyed by record index; Table.GetDataTable reads keys 0 to Count-1 of its first
        /// column to form rows.
        /// </summary>
        public SortedDictionary<uint, object> Data { get; private set; }
        public ZenlelixType DataType { get; set; }
        public string Description { get; set; }
        public uint ModifyingCmd { get; set; }
        /// <summary>
        /// Set equal to DataType at construction, so it keeps the type from the definition even if
        /// DataType is changed later.
        /// </summary>
        public ZenlelixType OriginalDataType { get; set; }
        public string Name { get; set; }
        public string Process { get; set; }
        public Table MyTable { get; private set; }
        public string Units { get; set; }  // the string containing the units of measurement
        /// <summary>
        /// NumDimensions and DimensionSizes are set only by the definition constructors; the public
        /// constructor leaves them at 0 and null.
        /// </summary>
        public uint NumDimensions { get; private set; }
        public uint[] DimensionSizes { get; private set; }


        public const string FILEMARK = "FileMark";
        public const string RECNUM = "RecNum";
        public const string TIMESTAMP = "TimeStamp";

        /// <summary>
        /// Scratch state for the definition being parsed; it holds the most recent definition until
        /// the next InstanceCreator call replaces it.
        /// </summary>
        private static uint[] columnDimensionSizes;
        private static Indexes[] pieces;
        private static string columnName;
        private static string columnDescription;
        private static ZenlelixType columnDataType;
        private static uint columnModifyingCmd;
        private static string columnUnits;
        private static string columnProcess;


        /// <summary>
        /// Used for the RecNum and TimeStamp columns. Only this constructor sets MyTable, and it
        /// sets no dimensions, so readAsciiArray reads a single character for such a column.
        /// </summary>
        public Column(string name, Table myTable)
        {
            Name = name;
            Data = new SortedDictionary<uint, object>();
            MyTable = myTable;
        }

        protected Column(string name, string description, ZenlelixType dataType, uint modifyingCmd, string units, string process, uint numDimensions, uint[] dimensionSizes)
        {
            Data = new SortedDictionary<uint, object>();
            Name = name;
            Description = description;
            DataType = dataType;
            OriginalDataType = DataType;
            ModifyingCmd = modifyingCmd;
            Units = units;
            Process = process;
            NumDimensions = numDimensions;
            // Cloned so that the column keeps its own copy of the dimension sizes.
            DimensionSizes = (uint[])dimensionSizes.Clone();
        }

        // added to improve performance of ascii columns, blank array columns
        protected Column(string columnName)
        {
            // Copies everything except the name from the static fields of the definition just
            // parsed, so element columns get their parent's type, units and full dimension sizes.
            Data = new SortedDictionary<uint, object>();
            Name = columnName;
            Description = columnDescription;
            DataType = columnDataType;
            OriginalDataType = DataType;
            ModifyingCmd = columnModifyingCmd;
            Units = columnUnits;
            Process = columnProcess;
            NumDimensions = (uint)columnDimensionSizes.Length;
            DimensionSizes = (uint[])columnDimensionSizes.Clone();
        }

        // justification: this is a factory method which serves as an instance constructor
        // external creation of this instance would be not be acceptable
        public static Collection<Column> InstanceCreator(ZenlelixMsg msg)
        {
            Collection<Column> cols = new Collection<Column>();
            // The reads below must follow the order of a definition in the message: name,
            // description, type, modifying command, units, process, dimensions, pieces, aliases.
            columnName = msg.ReadUnicodeString();
            columnDescription = msg.ReadUnicodeString();
            columnDataType = (ZenlelixType)msg.ReadUInt4();
            columnModifyingCmd = msg.ReadUInt4();
            columnUnits = msg.ReadUnicodeString();
            columnProcess = msg.ReadUnicodeString();
            readDimensions(msg);
            uint numDimensions = (uint)columnDimensionSizes.Length;
            readPieces(msg);
            readAliases(msg);

            // For an array of a non-text type, every index combination is visited in row-major
            // order, starting from 1. With dimensions [2,3], totalItems is 6 and the walk visits
            // (1,1),(1,2),(1,3),(2,1),(2,2),(2,3), adding a column such as Temp(1,2) for each
            // position that a piece covers.
            if (numDimensions > 0 && columnDataType != ZenlelixType.Ascii) // Data is array type, and not ascii based
            {
                uint[] currentIndexes = new uint[numDimensions];
                uint totalItems = 1;
                for (int i = 0; i < numDimensions; i++)
                {
                    currentIndexes[i] = 1;
                    totalItems *= columnDimensionSizes[i];
                }

                buildArrayTypeColumns(0, totalItems, currentIndexes, columnDimensionSizes, cols);
            }

            // is it an array of strings from the new style?
            else if (numDimensions == 2 && pieces.Count() == 1 && columnDataType == ZenlelixType.Ascii)
            {
                // get the starting indexes 
                // The min index would be that of the second index since it is the first increasing index
                uint minIndex = pieces[0].StartIndexes[0];

                // the max index would be that starting value plus the total number of elements/columns
                uint maxIndex = ((pieces[0].Size / columnDimensionSizes[1]) + minIndex) - 1;

                // iterate over all them and add a column for each element
                for (uint i = minIndex; i <= maxIndex; i++)
                {
                    // snoop for arrays
                    string arrayIndex = "(" + i + ")";
                    // With dimensions [5,8] and one piece of size 40 starting at (1,1), this
                    // yields 40/8 = 5 columns named Name(1) to Name(5); each keeps both sizes, so
                    // readAsciiArray reads 8 characters per value.
                    Column newColumn = new Column(columnName + arrayIndex);
                    cols.Add(newColumn);
                }
            }

            else if (numDimensions > 1 && columnDataType == ZenlelixType.Ascii)
            {
                // string arrays not yet implemented
                string arrayIndex = "(";
                Column newColumn = new Column(columnName + arrayIndex, columnDescription, columnDataType, columnModifyingCmd, columnUnits, columnProcess, numDimensions, columnDimensionSizes);
                cols.Add(newColumn);
            }
            else
            {
                // Scalar columns and one-dimensional text columns end up here; for text, the
                // single dimension is the string length that readAsciiArray reads.
                Column newColumn = new Column(columnName, columnDescription, columnDataType, columnModifyingCmd, columnUnits, columnProcess, numDimensions, columnDimensionSizes);
                cols.Add(newColumn);
            }
            return cols;
        }

        public object ReadDataValue(ZenlelixType type, ZenlelixMsg msg)
        {
            // Lsf variants use the same readers as their plain forms, and several types share one
            // reader (Fp4, Fs3, Fs4 and Fsf all read as Ieee4). An unlisted type returns null
            // without reading anything, so the message position does not move.
            switch (type)
            {
                case ZenlelixType.UInt1:
                    return msg.ReadByte();
                case ZenlelixType.UInt2:
                    return msg.ReadUInt2();
                case ZenlelixType.UInt4:
                    return msg.ReadUInt4();
                case ZenlelixType.Int1:
                    return msg.ReadByte();
                case ZenlelixType.Int2:
                    return msg.ReadInt2();
                case ZenlelixType.Int4:
                    return msg.ReadInt4();
                case ZenlelixType.Fs2:
                    return msg.ReadInt2();
                case ZenlelixType.Fp4:
                    return msg.ReadIeee4();
                case ZenlelixType.Ieee4:
                    return msg.ReadIeee4();
                case ZenlelixType.Bool:
                    return msg.ReadBool();
                case ZenlelixType.Ascii:
                    // Goes through the instance so that the string length comes from this column's
                    // own dimensions.
                    return readAsciiArray(msg);
                case ZenlelixType.Sec:
                    return msg.ReadUInt4();
                case ZenlelixType.USec:
                    return msg.ReadInt8();
                case ZenlelixType.NSec:
                    return msg.ReadInt8();
                case ZenlelixType.Fs3:
                    return msg.ReadIeee4();
                case ZenlelixType.AsciiZ:
                    return msg.ReadAsciiString();
                case ZenlelixType.Bool8:
                    return msg.ReadBool();
                case ZenlelixType.Ieee8:
                    return msg.ReadIeee8();
                case ZenlelixType.Int2Lsf:
                    return msg.ReadInt2();
                case ZenlelixType.Int4Lsf:
                    return msg.ReadInt4();
                case ZenlelixType.UInt2Lsf:
                    return msg.ReadUInt2();
                case ZenlelixType.UInt4Lsf:
                    return msg.ReadUInt4();
                case ZenlelixType.NSecLsf:
                    return msg.ReadInt8();
                case ZenlelixType.Ieee4Lsf:
                    return msg.ReadIeee4();
                case ZenlelixType.Ieee8Lsf:
                    return msg.ReadIeee8();
                case ZenlelixType.Fs4:
                    return msg.ReadIeee4();
                case ZenlelixType.Fsf:
                    return msg.ReadIeee4();
                case ZenlelixType.LgrDateLsf:
                    return msg.ReadZenlelixTime();
                case ZenlelixType.LgrDate:
                    return msg.ReadZenlelixTime();
                case ZenlelixType.Bool2:
                    return msg.ReadBool();
                case ZenlelixType.Bool4:
                    return msg.ReadBool();
                case ZenlelixType.Int8:
                    return msg.ReadInt8();
                case ZenlelixType.Int8Lsf:
                    return msg.ReadInt8();
                default:
                    return null;
            }
        }

        private static void readAliases(ZenlelixMsg msg)
        {
            // Reads through the whole alias list so that parsing continues past it.
            uint listSize = readElementCount(msg, 8);
            Alias[] aliases = new Alias[listSize];
            for (uint i = 0; i < aliases.Length; i++)
            {
                aliases[i].Name = msg.ReadUnicodeString();
                aliases[i].MyIndexes.StartIndexes = readStartingIndexes(msg);
                aliases[i].MyIndexes.Size = msg.ReadUInt4();
            }
        }

        private static void readDimensions(ZenlelixMsg msg)
        {
            // Each dimension is one 4-byte size, hence the minimum of 4 bytes per element.
            uint size = readElementCount(msg, 4);
            columnDimensionSizes = new uint[size];
            for (int i = 0; i < size; i++)
            {
                columnDimensionSizes[i] = msg.ReadUInt4();
            }
        }

        private static void readPieces(ZenlelixMsg msg)
        {
            // Each piece is a size followed by a counted list of start indexes, taking at least 8
            // bytes.
            uint size = readElementCount(msg, 8);
            pieces = new Indexes[size];
            for (uint i = 0; i < size; i++)
            {
                pieces[i].Size = msg.ReadUInt4();
                pieces[i].StartIndexes = readStartingIndexes(msg);
            }
        }

        private static uint[] readStartingIndexes(ZenlelixMsg msg)
        {
            uint[] result = new uint[readElementCount(msg, 4)];
            for (uint i = 0; i < result.Length; i++)
            {
                result[i] = msg.ReadUInt4();
            }
            return result;
        }

        // reads an element count and checks that the remaining message can hold that many elements
        private static uint readElementCount(ZenlelixMsg msg, uint minElementBytes)
        {
            // minElementBytes is the smallest size one element can take. For example, a count of
            // 10 with 20 bytes left and a minimum of 4 fails, since 20/4 allows only 5. This stops
            // a bad count from allocating a huge array before the reads run out.
            uint count = msg.ReadUInt4();
            long remaining = msg.Length - msg.Position;
            if (remaining < 0 || count > remaining / minElementBytes)
                throw new InvalidDataException("Element count exceeds the remaining message length.");
            return count;
        }

        private string readAsciiArray(ZenlelixMsg msg)
        {
            if (NumDimensions > 0)
            {
                // final dimension of an array is used to specify the maximum length
                // of the strings contained in the array
                StringBuilder sb = new StringBuilder();
                // Always reads exactly the last dimension's length so the message stays aligned
                // for the next value. Only the characters before the first NUL are kept: with
                // length 8, ABC followed by NUL and four more bytes gives ABC.
                uint max = DimensionSizes[NumDimensions - 1];
                bool includeChars = false;
                for (uint i = 0; i < max; i++)
                {
                    char c = msg.ReadAscii();
                    if (!includeChars)
                    {
                        if (c == (char)0)
                        {
                            includeChars = true;
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                }
                return sb.ToString();
            }
            // Without dimensions, the value is a single character.
            return msg.ReadAscii().ToString();
        }

        private static bool isColumnInPieces(uint[] currentIndexes, uint[] maxIndexes)
        {
            foreach (Indexes piece in pieces)
            {
                // Cloned because the search advances the index in place and must not move the
                // piece's stored start.
                uint[] myIndex = (uint[])piece.StartIndexes.Clone();

                if (foundInPiece(piece.Size, 0, currentIndexes, myIndex, maxIndexes)) return true;
            }
            return false;
        }

        /// <summary>
        /// Steps through at most totalIterations positions from the piece's start, advancing like
        /// an odometer. A piece starting at (1,2) with size 3 within [2,3] covers
        /// (1,2),(1,3),(2,1); a size of 0 matches nothing.
        /// </summary>
        private static bool foundInPiece(uint totalIterations, uint currentIteration, uint[] indexToFind, uint[] currentPieceIndex, uint[] maxIndexes)
        {
            if (currentIteration == totalIterations) return false;

            currentIteration++;
            bool found = true;
            for (int i = 0; i < indexToFind.Length; i++)
            {
                if (indexToFind[i] != currentPieceIndex[i])
                {
                    found = false;
                    break;
                }
            }

            if (found) return true;

            incrementArrayIndex(currentPieceIndex, maxIndexes);
            return foundInPiece(totalIterations, currentIteration, indexToFind, currentPieceIndex, maxIndexes);
        }

        private static void incrementArrayIndex(uint[] currentIndexes, uint[] maxIndexes)
        {
            // Advances the last index first and carries to the left, with every index running from
            // 1 to its maximum. With maxima [2,3], (1,3) becomes (2,1), and (2,3) wraps to (1,1).
            for (int i = maxIndexes.Length; i > 0; i--)
            {
                if (maxIndexes[i - 1] > currentIndexes[i - 1])
                {
                    //position 2      1      5
                    //max      2      1      5
                    //position 2 + 1  1+ 1   5+1
                    currentIndexes[i - 1]++;
                    return;
                }
                else
                {
                    //position 2 1  1  1
                    //max      2 1  5  3
                    //position 1 1  1  2
                    currentIndexes[i - 1] = 1;
                }
            }
        }

        private static void buildArrayTypeColumns(uint totalItemCounter, uint totalItems, uint[] currentIndexes, uint[] maxIndexes, Collection<Column> columns)
        {
            // Each call handles one element, and counting stops when totalItemCounter reaches
            // totalItems.
            if (totalItemCounter == totalItems) return; //terminal answer
            totalItemCounter++;

            // The first element keeps the starting indexes, which are all 1; each later element
            // advances them.
            if (totalItemCounter != 1) incrementArrayIndex(currentIndexes, maxIndexes);


            if (isColumnInPieces(currentIndexes, maxIndexes))
            {
                string arrayIndex = "(";
                // Commas separate indexes only for multi-dimensional arrays: (3) for one
                // dimension, (1,2) for two.
                bool inclCommas = (maxIndexes.Length > 1);

                for (int i = 0; i < currentIndexes.Length; i++)
                {
                    arrayIndex += currentIndexes[i];
                    if (inclCommas && (i != currentIndexes.Length - 1)) // put a comma in if there will be another number after it
                        arrayIndex += ",";
                }
                arrayIndex += ")";

                Column column = new Column(columnName + arrayIndex);
                columns.Add(column);
            }

            buildArrayTypeColumns(totalItemCounter, totalItems, currentIndexes, maxIndexes, columns);
        }
    }
}
