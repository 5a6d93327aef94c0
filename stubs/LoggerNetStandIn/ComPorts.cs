// Stand-in for the network server (see Program.cs): the list of its COM ports. The stand-in's
// machine has none that the clients could use, so the list comes from the setting "comports":
// entries "name:friendly name" (or just "name") separated by ';'.
using System;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    partial class StandInServer
    {
        /// <summary>
        /// ListComports: transaction and whether friendly names are wanted. The answer carries the
        /// outcome, the count and each port's name and its friendly name (its name when none is
        /// wanted or set).
        /// </summary>
        [Handles(LoggerNetServerMessages.ListComPortsCmd)]
        void listComPorts(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            bool friendlyNames = msg.ReadBool();
            string[] ports = Setting("comports", "COM1:Communications Port (COM1);COM3:USB Serial Port (COM3)")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            ZenlelixMsg ack = NewMessage(LoggerNetServerMessages.ListComPortsAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4((uint)LoggerNetResponse.TransactionSucceeded);
            ack.AppendUInt4((uint)ports.Length);
            foreach (string port in ports)
            {
                string[] names = port.Split(new[] { ':' }, 2);
                ack.AppendAsciiString(names[0]);
                ack.AppendAsciiString(friendlyNames && names.Length > 1 ? names[1] : names[0]);
            }
            Send(session, ack);
        }
    }
}
