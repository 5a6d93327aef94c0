/*
 * Defines the argument objects that messaging and data-collection events hand to their handlers.
 * Each class only stores the values given to its constructor. ReasonEventArgs supplies a numeric
 * code and its text to the two message-bearing reason classes, and TransEventArgs supplies the
 * transaction number that the response, status and token classes build on. Most fields are
 * readonly, so one handler cannot change what later handlers of the same event see. The
 * collect-area and poll classes use plain public fields, which any handler can overwrite.
 */
using System;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.LoggerNet.ServerInterface;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Wraps one parsed message; MsgTransEventArgs extends it with the transaction number the
    /// message belongs to.
    /// </summary>
    public class MsgEventArgs : EventArgs
    {
        public readonly ZenlelixMsg msg;

        public MsgEventArgs(ZenlelixMsg msg)
        {
            this.msg = msg;
        }
    }

    /// <summary>
    /// Base for events that report a numeric code with its text; the two message-bearing subclasses
    /// below add the message the code refers to.
    /// </summary>
    public class ReasonEventArgs : EventArgs
    {
        public readonly uint code;
        public readonly string reason;

        public ReasonEventArgs(uint code, string reason)
        {
            this.code = code;
            this.reason = reason;
        }
    }

    public class MsgReasonEventArgs : ReasonEventArgs
    {
        public readonly ZenlelixMsg msg;

        public MsgReasonEventArgs(ZenlelixMsg msg, uint code, string reason)
            :base(code,reason)
        {
            this.msg = msg;
        }
    }

    /// <summary>
    /// Has the same fields and constructor order as MsgReasonEventArgs, so the two are told apart
    /// only by their type.
    /// </summary>
    public class MsgCodeEventArgs : ReasonEventArgs
    {
        public readonly ZenlelixMsg msg;

        public MsgCodeEventArgs(ZenlelixMsg msg, uint code, string reason)
            :base(code,reason)
        {
            this.msg = msg;
        }
    }

    /// <summary>
    /// Base for every argument class keyed by a transaction number, which lets a handler match the
    /// event to the request that started it.
    /// </summary>
    public class TransEventArgs : EventArgs
    {
        public readonly uint transactionNumber;

        public TransEventArgs(uint transactionNumber)
        {
            this.transactionNumber = transactionNumber;
        }
    }

    public class LevelEventArgs : EventArgs
    {
        public readonly uint level;

        public LevelEventArgs(uint level)
        {
            this.level = level;
        }
    }

    public class MsgTransEventArgs : MsgEventArgs
    {
        public readonly uint transactionNumber;

        public MsgTransEventArgs(ZenlelixMsg msg, uint transactionNumber)
            :base(msg)
        {
            this.transactionNumber = transactionNumber;
        }
    }

    /// <summary>
    /// Adds the response code returned for a transaction; MsgTransRespEventArgs further adds the
    /// message the code came in.
    /// </summary>
    public class TransRespEventArgs : TransEventArgs
    {
        public readonly uint responseCode;

        public TransRespEventArgs(uint transactionNumber, uint responseCode)
            :base(transactionNumber)
        {
            this.responseCode = responseCode;
        }
    }

    public class MsgTransRespEventArgs : TransRespEventArgs
    {
        public readonly ZenlelixMsg msg;

        public MsgTransRespEventArgs(ZenlelixMsg msg, uint transactionNumber, uint responseCode)
            :base(transactionNumber, responseCode)
        {
            this.msg = msg;
        }
    }

    public class TransStatusServerArgs : TransEventArgs
    {
        public readonly bool isAdmin;
        public readonly bool status;

        /// <summary>
        /// The constructor takes status before isAdmin, the reverse of the field order, so
        /// positional arguments must follow the parameter list.
        /// </summary>
        public TransStatusServerArgs(uint transactionNumber, bool status, bool isAdmin)
            :base(transactionNumber)
        {
            this.status = status;
            this.isAdmin = isAdmin;
        }
    }

    public class TransTokenDigestArgs : TransEventArgs
    {
        public readonly uint serverToken;
        /// <summary>
        /// The array is stored as given rather than copied, so any later change to it by the sender
        /// shows through to handlers.
        /// </summary>
        public readonly byte[] digest;

        public TransTokenDigestArgs(uint transactionNumber, uint serverToken, byte[] digest)
            :base(transactionNumber)
        {
            this.serverToken = serverToken;
            this.digest = digest;
        }
    }

    public class ObserverMessageEventArgs : EventArgs
    {
        public readonly ObserverMessage message;

        public ObserverMessageEventArgs(ObserverMessage message)
        {
            this.message = message;
        }
    }

    public class TablesUpdatedEventArgs : EventArgs
    {
        public readonly DeviceBase station;
        public readonly TableDefUpdateResponse tableDefResponse;

        public TablesUpdatedEventArgs(DeviceBase station, TableDefUpdateResponse tableDefResponse)
        {
            this.station = station;
            this.tableDefResponse = tableDefResponse;
        }
    }

    public class CollectAreaEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike most classes here, area is a writable field, so a handler may replace it before
        /// later handlers run.
        /// </summary>
        public CollectArea area;

        public CollectAreaEventArgs(CollectArea area)
        {
            this.area = area;
        }
    }

    public class CollectAreaResetEventArgs : EventArgs
    {
        public CollectArea area;
        /// <summary>
        /// outcome is the raw numeric result of the reset and, like area, is a writable field.
        /// </summary>
        public uint outcome;

        public CollectAreaResetEventArgs(CollectArea area, uint outcome)
        {
            this.area = area;
            this.outcome = outcome;
        }
    }

    /// <summary>
    /// Pairs the connected station with a ClockCheckResponse, the same response type that
    /// ClockEventArgs carries.
    /// </summary>
    public class DeviceConnectedEventArgs : EventArgs
    {
        public readonly DeviceBase station;
        public readonly ClockCheckResponse devConnResponse;

        public DeviceConnectedEventArgs(DeviceBase station, ClockCheckResponse devConnResponse)
        {
            this.station = station;
            this.devConnResponse = devConnResponse;
        }
    }

    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public readonly DeviceBase station;
        public readonly DeviceManageCommStoppedResponse devComResponse;

        public DeviceDisconnectedEventArgs(DeviceBase station, DeviceManageCommStoppedResponse devComResponse)
        {
            this.station = station;
            this.devComResponse = devComResponse;
        }
    }

    public class ClockEventArgs : EventArgs
    {
        public readonly DeviceBase station;
        public readonly long serverTime;  // Date when the clock was checked in LoggerNet server's time zone
        public readonly long loggerTime;  // Date when the clock was checked in the logger's time zone
        public readonly long timeDiff;    // Time offset, in seconds.  This is the total time offset made up by the difference in the client clock and logger clock, but also includes the difference in time zones.
        public readonly ClockCheckResponse response;

        public ClockEventArgs(DeviceBase station, long loggerTime, long timeDiff, ClockCheckResponse response)
        {
            this.station = station;
            // serverTime is derived rather than passed in: loggerTime 1000 with timeDiff 3600
            // gives serverTime 4600, so loggerTime must be in the same unit as timeDiff.
            this.serverTime = loggerTime + timeDiff;
            this.loggerTime = loggerTime;
            this.timeDiff = timeDiff;
            this.response = response;
        }
    }

    /// <summary>
    /// Tracks a manual poll's progress as values expected against values stored so far; the Ack
    /// variant adds the response code that ends the poll.
    /// </summary>
    public class DeviceManualPollStatusArgs : EventArgs
    {
        public uint valuesExpected;
        public uint valuesStored;

        public DeviceManualPollStatusArgs(uint valuesExpected, uint valuesStored)
        {
            this.valuesExpected = valuesExpected;
            this.valuesStored = valuesStored;
        }
    }

    public class DeviceManualPollAckArgs : EventArgs
    {
        public uint response;
        public uint valuesExpected;
        public uint valuesStored;

        public DeviceManualPollAckArgs(uint response, uint valuesExpected, uint valuesStored)
        {
            this.response = response;
            this.valuesExpected = valuesExpected;
            this.valuesStored = valuesStored;
        }
    }

    /// <summary>
    /// Holds the same counters as DeviceManualPollStatusArgs, but for a selective poll;
    /// SelectiveManualPollAckArgs adds the final response code.
    /// </summary>
    public class SelectiveManualPollStatusArgs : EventArgs
    {
        public uint valuesExpected;
        public uint valuesStored;

        public SelectiveManualPollStatusArgs(uint valuesExpected, uint valuesStored)
        {
            this.valuesExpected = valuesExpected;
            this.valuesStored = valuesStored;
        }
    }

    public class SelectiveManualPollAckArgs : EventArgs
    {
        public uint response;
        public uint valuesExpected;
        public uint valuesStored;

        public SelectiveManualPollAckArgs(uint response, uint valuesExpected, uint valuesStored)
        {
            this.response = response;
            this.valuesExpected = valuesExpected;
            this.valuesStored = valuesStored;
        }
    }

    /// <summary>
    /// Only outcome and errorMessage are set by the constructor; the statistics fields are public
    /// and keep their defaults until the sender fills them in.
    /// </summary>
    public class DeviceGetProgramStatisticsAckArgs : EventArgs
    {
        public uint outcome;
        public string osVersion;
        public uint osSig;
        public string serialNo;
        public string powerUpProg;
        public uint compileState;
        public string programName;
        public UInt16 programSig;
        public DateTime compileTime;
        public string compileResult;
        public string stationName;

        public string errorMessage;

        public DeviceGetProgramStatisticsAckArgs(uint outcome)
        {
            this.outcome = outcome;
            // errorMessage is derived once here by reading outcome as a ProgramStatisticsResponse;
            // changing outcome afterwards does not update it.
            errorMessage = MessageReasons.ResponseString((ProgramStatisticsResponse)outcome);
        }
    }
}
