// Stand-in for the network server (see Program.cs): subnet views, kept in memory as XML, e.g.
// <view name="North"><device name="PBRouter_1"/></view>: a named view of the network map that
// holds the branches of the devices it names. Clients list the views (EnumerateSubnetViews: the
// whole list again after each add, change or remove, with its trigger), watch one view's XML
// (MonitorSubnetView) or its devices (EnumerateSubnetViewMap), and add, change and remove views.
// Add, change and remove answer LoggerNetResponse codes: TransactionSucceeded, DeviceNameInvalid
// for a description without a name, UnknownDevice for a view that does not exist.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ZENLELIX.Tools.Clients.SubnetViews;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    class SubnetView
    {
        public uint Id;
        public string Name;
        public XElement Xml;
    }

    /// <summary>
    /// A client's enumeration, monitor or map of subnet views under its transaction.
    /// </summary>
    class SubnetViewWatch
    {
        public Session Session;
        public uint TransNum;
        public uint ViewId;
    }

    partial class StandInServer
    {
        /// <summary>
        /// Why an enumeration, a monitor or a map stopped (the reasons of their stopped
        /// notifications).
        /// </summary>
        const uint invalidTransaction = 1, stoppedByClient = 2, mapInvalidView = 2, viewDeleted = 3, mapStoppedByClient = 4;

        readonly List<SubnetView> subnetViews = new List<SubnetView>();
        readonly List<SubnetViewWatch> viewEnumerations = new List<SubnetViewWatch>();
        readonly List<SubnetViewWatch> viewMonitors = new List<SubnetViewWatch>();
        readonly List<SubnetViewWatch> viewMaps = new List<SubnetViewWatch>();
        uint lastSubnetViewId;

        /// <summary>
        /// The view that the XML text describes; null if the text is no XML or names no view.
        /// </summary>
        static SubnetView parseSubnetView(string xml)
        {
            try
            {
                XElement root = XElement.Parse(xml);
                string name = (string)root.Attribute("name");
                return string.IsNullOrEmpty(name) ? null : new SubnetView { Name = name, Xml = root };
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static void sendStopped(object messageType, SubnetViewWatch watch, uint reason)
        {
            ZenlelixMsg msg = NewMessage(messageType);
            msg.AppendUInt4(watch.TransNum);
            msg.AppendUInt4(reason);
            Send(watch.Session, msg);
        }

        /// <summary>
        /// Ends the watch with the transaction of the stop command: its stopped notification gives
        /// the reason, or invalidTransaction when the session has no such watch.
        /// </summary>
        static void stopWatch(List<SubnetViewWatch> watches, Session session, ZenlelixMsg msg, object stoppedType, uint reason)
        {
            var stop = new SubnetViewWatch { Session = session, TransNum = msg.ReadUInt31() };
            SubnetViewWatch watch = watches.FirstOrDefault(w => w.Session == session && w.TransNum == stop.TransNum);
            watches.Remove(watch);
            sendStopped(stoppedType, stop, watch == null ? invalidTransaction : reason);
        }

        /// <summary>
        /// The whole list of views, with why it is sent (SubnetEnumTriggerType).
        /// </summary>
        void sendSubnetViews(SubnetViewWatch watch, SubnetEnumTriggerType trigger)
        {
            ZenlelixMsg msg = NewMessage(LoggerNetServerMessages.EnumerateSubnetViewsNotification);
            msg.AppendUInt4(watch.TransNum);
            msg.AppendUInt4((uint)trigger);
            msg.AppendUInt4((uint)subnetViews.Count);
            foreach (SubnetView view in subnetViews)
            {
                msg.AppendUInt4(view.Id);
                msg.AppendUnicodeString(view.Name);
            }
            Send(watch.Session, msg);
        }

        static void sendSubnetViewXml(SubnetViewWatch watch, SubnetView view)
        {
            byte[] xml = Encoding.UTF8.GetBytes(view.Xml.ToString(SaveOptions.DisableFormatting));
            ZenlelixMsg msg = NewMessage(LoggerNetServerMessages.MonitorSubnetViewNotification);
            msg.AppendUInt4(watch.TransNum);
            msg.AppendUInt4((uint)xml.Length);
            msg.AppendByteArray(xml, xml.Length);
            Send(watch.Session, msg);
        }

        /// <summary>
        /// The devices of the view: the branch of each device it names, in map order, with levels
        /// counted from the named device.
        /// </summary>
        void sendSubnetViewMap(SubnetViewWatch watch, SubnetView view)
        {
            var devices = new List<MapDevice>();
            var levels = new List<uint>();
            foreach (int root in view.Xml.Elements("device").Select(d => indexOf((string)d.Attribute("name") ?? "")).Where(i => i >= 0))
            {
                foreach (MapDevice device in networkMap.GetRange(root, branchEnd(root) - root + 1).Where(d => !devices.Contains(d)))
                {
                    devices.Add(device);
                    levels.Add(device.Level - networkMap[root].Level);
                }
            }
            ZenlelixMsg msg = NewMessage(LoggerNetServerMessages.EnumerateSubnetViewMapNotification);
            msg.AppendUInt4(watch.TransNum);
            msg.AppendUInt4((uint)devices.Count);
            for (int i = 0; i < devices.Count; i++)
            {
                msg.AppendUInt4((uint)devices[i].Type);
                msg.AppendUInt4(devices[i].Id);
                msg.AppendUnicodeString(devices[i].Name);
                msg.AppendUInt31(levels[i]);
            }
            Send(watch.Session, msg);
        }

        /// <summary>
        /// Tells every open enumeration, monitor and map of the view about its change.
        /// </summary>
        void subnetViewChanged(SubnetView view, SubnetEnumTriggerType trigger)
        {
            viewEnumerations.RemoveAll(w => !isOpen(w.Session));
            viewMonitors.RemoveAll(w => !isOpen(w.Session));
            viewMaps.RemoveAll(w => !isOpen(w.Session));
            viewEnumerations.ForEach(w => sendSubnetViews(w, trigger));
            foreach (SubnetViewWatch watch in viewMonitors.Where(w => w.ViewId == view.Id).ToList())
            {
                if (trigger == SubnetEnumTriggerType.SubnetDeleted)
                {
                    viewMonitors.Remove(watch);
                    sendStopped(LoggerNetServerMessages.MonitorSubnetViewStoppedNotification, watch, viewDeleted);
                }
                else
                {
                    sendSubnetViewXml(watch, view);
                }
            }
            foreach (SubnetViewWatch watch in viewMaps.Where(w => w.ViewId == view.Id).ToList())
            {
                if (trigger == SubnetEnumTriggerType.SubnetDeleted)
                {
                    viewMaps.Remove(watch);
                    sendStopped(LoggerNetServerMessages.EnumerateSubnetViewMapStoppedNotification, watch, viewDeleted);
                }
                else
                {
                    sendSubnetViewMap(watch, view);
                }
            }
        }

        [Handles(LoggerNetServerMessages.EnumerateSubnetViewsStartCmd)]
        void enumerateSubnetViewsStart(Session session, ZenlelixMsg msg)
        {
            var watch = new SubnetViewWatch { Session = session, TransNum = msg.ReadUInt31() };
            viewEnumerations.Add(watch);
            sendSubnetViews(watch, SubnetEnumTriggerType.SubnetAddedOrInitialListing);
        }

        [Handles(LoggerNetServerMessages.EnumerateSubnetViewsStopCmd)]
        void enumerateSubnetViewsStop(Session session, ZenlelixMsg msg)
        {
            stopWatch(viewEnumerations, session, msg, LoggerNetServerMessages.EnumerateSubnetViewsStoppedNotification, stoppedByClient);
        }

        /// <summary>
        /// MonitorSubnetViewStart: transaction and view; the view's XML now and after each change.
        /// </summary>
        [Handles(LoggerNetServerMessages.MonitorSubnetViewStartCmd)]
        void monitorSubnetViewStart(Session session, ZenlelixMsg msg)
        {
            var watch = new SubnetViewWatch { Session = session, TransNum = msg.ReadUInt31(), ViewId = msg.ReadUInt31() };
            SubnetView view = subnetViews.FirstOrDefault(v => v.Id == watch.ViewId);
            if (view == null)
            {
                sendStopped(LoggerNetServerMessages.MonitorSubnetViewStoppedNotification, watch, viewDeleted);
                return;
            }
            viewMonitors.Add(watch);
            sendSubnetViewXml(watch, view);
        }

        [Handles(LoggerNetServerMessages.MonitorSubnetViewStopCmd)]
        void monitorSubnetViewStop(Session session, ZenlelixMsg msg)
        {
            stopWatch(viewMonitors, session, msg, LoggerNetServerMessages.MonitorSubnetViewStoppedNotification, stoppedByClient);
        }

        /// <summary>
        /// EnumerateSubnetViewMapStart: transaction, view and an option word (not used here).
        /// </summary>
        [Handles(LoggerNetServerMessages.EnumerateSubnetViewMapStartCmd)]
        void enumerateSubnetViewMapStart(Session session, ZenlelixMsg msg)
        {
            var watch = new SubnetViewWatch { Session = session, TransNum = msg.ReadUInt31(), ViewId = msg.ReadUInt31() };
            SubnetView view = subnetViews.FirstOrDefault(v => v.Id == watch.ViewId);
            if (view == null)
            {
                sendStopped(LoggerNetServerMessages.EnumerateSubnetViewMapStoppedNotification, watch, mapInvalidView);
                return;
            }
            viewMaps.Add(watch);
            sendSubnetViewMap(watch, view);
        }

        [Handles(LoggerNetServerMessages.EnumerateSubnetViewMapStopCmd)]
        void enumerateSubnetViewMapStop(Session session, ZenlelixMsg msg)
        {
            stopWatch(viewMaps, session, msg, LoggerNetServerMessages.EnumerateSubnetViewMapStoppedNotification, mapStoppedByClient);
        }

        [Handles(LoggerNetServerMessages.AddSubnetViewCmd)]
        void addSubnetView(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            SubnetView view = parseSubnetView(msg.ReadAsciiString());
            acknowledge(session, LoggerNetServerMessages.AddSubnetViewAck, transNum,
                (uint)(view == null ? LoggerNetResponse.DeviceNameInvalid : LoggerNetResponse.TransactionSucceeded));
            if (view != null)
            {
                view.Id = ++lastSubnetViewId;
                subnetViews.Add(view);
                logTransaction("subnet view {0} added", view.Name);
                subnetViewChanged(view, SubnetEnumTriggerType.SubnetAddedOrInitialListing);
            }
        }

        [Handles(LoggerNetServerMessages.ChangeSubnetViewCmd)]
        void changeSubnetView(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint viewId = msg.ReadUInt31();
            SubnetView view = subnetViews.FirstOrDefault(v => v.Id == viewId);
            SubnetView changed = parseSubnetView(msg.ReadAsciiString());
            LoggerNetResponse response = view == null ? LoggerNetResponse.UnknownDevice
                : changed == null ? LoggerNetResponse.DeviceNameInvalid : LoggerNetResponse.TransactionSucceeded;
            acknowledge(session, LoggerNetServerMessages.ChangeSubnetViewAck, transNum, (uint)response);
            if (response == LoggerNetResponse.TransactionSucceeded)
            {
                view.Name = changed.Name;
                view.Xml = changed.Xml;
                logTransaction("subnet view {0} changed", view.Name);
                subnetViewChanged(view, SubnetEnumTriggerType.SubnetRenamedOrHasFocus);
            }
        }

        [Handles(LoggerNetServerMessages.RemoveSubnetViewCmd)]
        void removeSubnetView(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint viewId = msg.ReadUInt31();
            SubnetView view = subnetViews.FirstOrDefault(v => v.Id == viewId);
            acknowledge(session, LoggerNetServerMessages.RemoveSubnetViewAck, transNum,
                (uint)(view == null ? LoggerNetResponse.UnknownDevice : LoggerNetResponse.TransactionSucceeded));
            if (view != null)
            {
                subnetViews.Remove(view);
                logTransaction("subnet view {0} removed", view.Name);
                subnetViewChanged(view, SubnetEnumTriggerType.SubnetDeleted);
            }
        }
    }
}
