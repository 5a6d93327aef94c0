/*
 * Event arguments that pair a station's answer to a set or get variable command with the station,
 * table name and column name it concerns.
 */
using System;
using System.Collections.Generic;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Clients.Station
{
    /// <summary>
    /// The station's answer to a SetVariable command for one column of a table.
    /// </summary>
    public class SetVariableEventArgs : EventArgs
    {
        public readonly SetVariableResponse response;
        public readonly StationDevice station;
        public readonly string tableName;
        public readonly string columnName;

        /// <summary>
        /// Stores each argument as given, with no checks, so a null argument leaves its field null.
        /// </summary>
        public SetVariableEventArgs(SetVariableResponse response, StationDevice station, string tableName, string columnName)
        {
            this.response = response;
            this.station = station;
            this.tableName = tableName;
            this.columnName = columnName;
        }
    }

    /// <summary>
    /// The station's answer to a GetVariable command: the outcome and the values read.
    /// </summary>
    public class GetVariableEventArgs : EventArgs
    {
        public readonly GetVariableOutcome outcome;
        public readonly ZenlelixType dataType;
        /// <summary>
        /// Holds the caller's list itself, not a copy; readonly only stops this field being
        /// reassigned, so the list's contents can still change after the event is raised.
        /// </summary>
        public readonly List<object> values;
        public readonly StationDevice station;
        public readonly string tableName;
        public readonly string columnName;

        /// <summary>
        /// Like the set variant, it stores each argument unchecked.
        /// </summary>
        public GetVariableEventArgs(GetVariableOutcome outcome, ZenlelixType dataType, List<object> values, StationDevice station, string tableName, string columnName)
        {
            this.outcome = outcome;
            this.dataType = dataType;
            this.values = values;
            this.station = station;
            this.tableName = tableName;
            this.columnName = columnName;
        }
    }
}
