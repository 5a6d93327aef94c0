// Stand-in for the data-logger network server that the ZENLELIX.Tools clients (LoggerNetBase,
// NetworkMapClient, DeviceBase, DataBrokerBase...) talk to. That server commands real devices and
// is not available here; this console program listens on loopback and answers the clients'
// commands from a small in-memory state. Start: mono LoggerNetStandIn.exe <port> [name=value ...]
// (port 0 takes a free port; settings: account, password, comports). It prints "listening on <port>" once
// ready, then one line per message it receives.
using System;
using System.Collections.Generic;

namespace LoggerNetStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < args.Length; i++)
            {
                int equals = args[i].IndexOf('=');
                settings[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
            }
            new StandInServer(int.Parse(args[0]), settings).Run();
        }
    }
}
