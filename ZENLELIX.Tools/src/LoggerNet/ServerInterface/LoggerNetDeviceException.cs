/*
 * Exception type that only passes its message to the base Exception constructor.
 */
using System;

namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    public class LoggerNetDeviceException : Exception
    {
        public LoggerNetDeviceException(string message) : base(message)
        {
        }
    }
}
