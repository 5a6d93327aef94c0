using System;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Setting identifiers for a collect area; values are protocol ids, so reordering breaks
    /// exchange with the server.
    /// </summary>
    public enum LoggerNetCollectAreaSettings
    {
        /// <summary>
        /// type=Csv, A comma-separated list of tables to send
        /// </summary>
        TablesWritten = 1,

        /// <summary>
        /// type=Boolean, Turns the schedule on/off
        /// </summary>
        ScheduleEnabled = 2,

        /// <summary>
        /// type=xxx, an internal id used to maintain CollectAreas states when logger actions occur
        /// </summary>
        FsArea = 3,

        /// <summary>
        /// type=xxx, retains whether the record from the firestore should retain the whole record.
        /// </summary>
        FsCacheData = 4,

        /// <summary>
        /// type=xxx, how the firestore data is ported out
        /// </summary>
        FsOutputOption = 5,

        /// <summary>
        /// type=xxx, output format
        /// </summary>
        FsOutputFormat = 6,

        /// <summary>
        /// type=xxx, an output name
        /// </summary>
        FsOutputName = 7,

        /// <summary>
        /// type=xxx, HowToCollect action for DataFileCollect
        /// </summary>
        FsCollectMode = 8,

        /// <summary>
        /// type=xxx, DataFileCollect's treatment of its header's logger table info
        /// </summary>
        FsCollectAllOnFirstPoll = 9,

        /// <summary>
        /// type=xxx, used if FsCollectMode is CustomCollect   
        /// </summary>
        FsArraysToCollectOnFirstPoll = 10,

        /// <summary>
        /// type=xxx, DataFilecollect's most to return
        /// </summary>
        FsMaxArraysToPoll = 11,

        /// <summary>
        /// type=xxx, where to look on natural sort
        /// </summary>
        FsCurrentLoc = 12,

        /// <summary>
        /// Fs settings run 3 to 12; table settings begin here at 13.
        /// </summary>
        TableLastRecNo = 13,

        InlocIds = 14,

        CacheData = 15,

        /// <summary>
        /// type=xxx, Turn on/off cached data and under what conditions
        /// </summary>
        DataFileOutputOption = 16,

        /// <summary>
        /// type=xxx, file name for dataFileOutputOutput, "use the default"
        /// </summary>
        DataFileOutputName = 17,


        /// <summary>
        /// type=xxx, converts the logger timestamp to
        /// the timestamp format for LoggerNet use
        /// </summary>
        DataFileTimeStampResolution = 18,

        /// <summary>
        /// type=xxx, the format of the data in the file
        /// </summary>
        DataFileOutputFormat = 19,

        /// <summary>
        ///   type=xxx, a format string indicating how to format a timestamp when written in the collected data file,
        ///   the default is:  yyyy-MM-dd HH:mm:ss
        ///   The following are typical candidates for this string; year, day, month, hours, minutes, seconds.
        ///   https://msdn.microsoft.com/en-us/library/0c899ak8(v=vs.110).aspx
        /// </summary>
        DataFileToaHeaderFormat = 20,

        /// <summary>
        /// type=xxx, if useDefaultDataFileOutputName is false, then this command is used
        /// </summary>
        ExtendedDataFileOutputName = 21,

        /// <summary>
        /// type=xxx, if true, then uses the LN defaults for data collection output, i.e. directory, filename, extension
        /// 
        /// </summary>
        UseDefaultDataFileOutputName = 22,

        /// <summary>
        /// type=xxx, corresponds to the radio buttons that allow the user to choose how to poll firestore. Choices (0-3):
        ///   Collect Output Value(s)
        ///   Collect Average Value
        ///   Collect Current Value
        ///   Collect Raw Output Array
        /// </summary>
        FsValuesToPoll = 23,

        /// <summary>
        /// type=xxx, this specifies a dropdown containing the following options:
        ///   Collect all (unread) records
        ///   Collect X new records on first poll
        ///   Collect last X records on first poll
        /// </summary>
        TableCollectMode = 24,

        /// <summary>
        /// type=xxx, treatment of tables header data
        /// </summary>
        TableCollectAllOnFirstPoll = 25,

        /// <summary>
        /// type=xxx, how many records on first collect if tableCollectMode is (1)
        /// </summary>
        TableRecordsToCollectOnFirstPoll = 26,

        /// <summary>
        /// type=xxx, most records to send
        /// </summary>
        TableMaxRecordsToPoll = 27,

        /// <summary>
        /// type=xxx, corresponds to the popup dialog for specifying output file format (TOA5/CSV)
        /// </summary>
        TableFileFormat = 28,

        /// <summary>
        /// Values 30 to 34 hold custom option blocks picked by TableFileFormat.
        /// </summary>
        LoggerTableNum = 29,

        /// <summary>
        /// type=custom, if the TableFileFormat is char-based (CSV), this will provide options
        /// </summary>
        customCsvFormatOptions = 30,

        /// <summary>
        /// type=custom, if the TableFileFormat is Toa5, this will provide options
        /// </summary>
        Toa5FormatOptions = 31,

        /// <summary>
        /// type=custom, if the TableFileFormat is Tob1, this will provide options
        ///   csPassCorruptData
        ///   csCCMode 
        /// </summary>
        Tob1FormatOptions = 32,

        /// <summary>
        /// type=custom, if the TableFileFormat is Binary (NOH), this will provide options
        ///   csPassCorruptData
        ///   csCCMode 
        /// </summary>
        NohFormatOptions = 33,

        /// <summary>
        /// type=custom, used when TableFileFormat = CSIXML, this will provide options
        /// </summary>
        CsixmlFormatOptions = 34,

        /// <summary>
        /// type = csv,  additional URL for when CollectMethod=Rwis
        /// </summary>
         RwisSnapShotSourceFilePaths = 35,

        /// <summary>
        /// type = DataFileOutputName, read valid setting of DataFileOutputName which will be different from what was supplied in order
        /// to create unique file names.
        ///   -1  -2  -3
        /// </summary>
        LastDataFileOutputName = 36
    }
}
