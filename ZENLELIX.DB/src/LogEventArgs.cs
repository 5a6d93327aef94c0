/*
 * Event data that pairs a log message with its LogKind, both stored as public fields by the
 * constructor.
 */
using System;

namespace ZENLELIX.DB
{
    public class LogEventArgs : EventArgs
    {
        public LogKind kind;
        public string msg;
        public LogEventArgs(LogKind kind, string msg)
        {
            this.kind = kind;
            this.msg = msg;
        }
    }
}
