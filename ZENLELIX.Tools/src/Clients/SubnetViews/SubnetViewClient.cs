using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;
using System;

namespace ZENLELIX.Tools.Clients.SubnetViews
{
    /// <summary>
    /// Development class not currently used
    /// </summary>
    public class SubnetViewClient
    {
        /// <summary>
        /// volatile variables used instead of locks in OnPropertyChanged
        /// </summary>
        volatile System.Threading.SynchronizationContext MainThreadContext;
        /// <summary>
        /// MainThreadID is captured in the constructor, but MainThreadContext only in
        /// ConnectToServerViaTCP, so both must run on the same thread or posted events land on a
        /// different thread from the one compared against.
        /// </summary>
        volatile int MainThreadID;

        /// <summary>
        /// Pointer to the LoggerNetBase class used for enumerating Subnet Views
        /// </summary>
        public LoggerNetBase myLNBase { get; private set; }

        /// <summary>
        /// The latest SubnetEnumeration class received
        /// </summary>
        public SubnetEnumeration LatestEnumeration { get; private set; }

        /// <summary>
        /// Indicates whether subnet enumeration is currently active
        /// </summary>
        public bool EnumeratorListening { get; private set; }

        /// <summary>
        /// Indicates whether subnet monitoring is currently active
        /// </summary>
        public bool MonitorListening { get; private set; }

        /// <summary>
        /// Indicates whether subnet map enumeration is currently active
        /// </summary>
        public bool MapperListening { get; private set; }

        /// <summary>
        /// Transaction ID for software subnet view enumeration
        /// </summary>
        private uint SubnetEnumTranID = 99999;

        /// <summary>
        /// Transaction ID for software subnet monitor
        /// </summary>
        private uint SubnetMonitorTranID = 9999;

        /// <summary>
        /// Transaction ID for software subnet map enumeration
        /// </summary>
        private uint SubnetMapperTranID = 999;

        /// <summary>
        /// Initializes the Client
        /// </summary>
        /// <param name="theLNBase">Pointer to a LoggerNetBase class</param>
        public SubnetViewClient(LoggerNetBase theLNBase)
        {
            //set member pointer
            myLNBase = theLNBase;

            //
            //subscribe to the LoggerNetBase events
            //
            //subscribe to the OnEnumerateSubnetViewsAck/Notification/NotSupport event
            myLNBase.OnEnumerateSubnetViewsNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnEnumerateSubnetViewsNotification);

            //subscribe to the OnEnumerateSubnetViewsStopped events
            myLNBase.OnEnumerateSubnetViewsStoppedNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnEnumerateSubnetViewsStoppedNotification);

            //subscribe to the OnMonitorSubnetViewAck/OnMonitorSubnetViewNotification/OnMonitorSubnetViewNotSupported
            myLNBase.OnMonitorSubnetViewNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnMonitorSubnetViewNotification);

            //subscribe to the OnMonitorSubnetViewStoppedNotification
            myLNBase.OnMonitorSubnetViewStoppedNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnMonitorSubnetViewStoppedNotification);

            //subscribe to the OnEnumerateSubnetViewMapAck/OnEnumerateSubnetViewMapNotification/OnEnumerateSubnetViewMapNotSupported
            myLNBase.OnEnumerateSubnetViewMapNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnEnumerateSubnetViewMapNotification);

            //subscribe to the OnEnumerateSubnetViewMapStoppedNotification
            myLNBase.OnEnumerateSubnetViewMapStoppedNotification += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnEnumerateSubnetViewMapStoppedNotification);

            //subscribe to add/change/remove
            myLNBase.OnAddSubnetViewAck += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnAddSubnetViewAck);
            // Change acks are subscribed but the handler raises nothing, so callers get no event
            // for a change; the same holds for add.
            myLNBase.OnChangeSubnetViewAck += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnChangeSubnetViewAck);
            // Remove acks are the only add/change/remove replies turned into an event,
            // OnSubnetRemoved.
            myLNBase.OnRemoveSubnetViewAck += new EventHandler<Messaging.MsgTransEventArgs>(LNBase_OnRemoveSubnetViewAck);

            //record the main thread ID
            MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Connect to a running instance LoggerNet Server
        /// </summary>
        public void ConnectToServerViaTCP()
        {
            //connect the underlying LoggerNetBase
            myLNBase.ConnectToServer();

            //save the current thread context
            MainThreadContext = System.Threading.SynchronizationContext.Current;
        }
        /// <summary>
        /// Starts the subnet view enumerator (traps events for new, renamed, and deleted subnet names)
        /// </summary>
        /// <returns></returns>
        public void StartSubnetEnumerator()
        {
            //record the transaction ID in the member variable
            SubnetEnumTranID = myLNBase.GetTransNum();

            //send the enumerate subnet views cmd
            myLNBase.EnumerateSubnetViewsStartCmd(SubnetEnumTranID);
        }
        /// <summary>
        /// Stops the currently listening subnet view enumerator
        /// </summary>
        public void StopSubnetEnumerator()
        {
            // The stop is sent with whatever enumerator transaction was last recorded; before any
            // start this is the initial 99999, and unlike the monitor stop it is not gated on
            // EnumeratorListening.
            myLNBase.EnumerateSubnetViewsStopCmd(SubnetEnumTranID);
        }

        /// <summary>
        /// Starts the subnet monitor using the specified subnet set ID as the subject
        /// </summary>
        /// <param name="theSubnetID">Subnet Set to monitor</param>
        /// <returns></returns>
        public void StartSubnetMonitor(uint theSubnetID)
        {
            // Each start takes a fresh transaction number and overwrites the previous one, so only
            // the most recent monitor can later be stopped through this client.
            SubnetMonitorTranID = myLNBase.GetTransNum();
            myLNBase.MonitorSubnetViewStartCmd(SubnetMonitorTranID, theSubnetID);
        }
        /// <summary>
        /// Stops the subnet monitor using the currrent transaction
        /// </summary>
        public void StopSubnetMonitor()
        {
            // The stop is only sent once a monitor notification has set MonitorListening; a stop
            // requested before the first notification arrives is silently dropped.
            if (MonitorListening) myLNBase.MonitorSubnetViewStopCmd(SubnetMonitorTranID);
        }

        /// <summary>
        /// Starts the subnet mapper: traps events that disclose the sensors in each subnet view
        /// </summary>
        /// <param name="theSubnetID">ID of the subnet to map</param>
        /// <param name="theSubnetOption">Subnet mapping option</param>
        /// <returns></returns>
        public void StartSubnetMapper(uint theSubnetID, uint theSubnetOption)
        {
            //record the mapper transaction ID in the member variable (to be sent with all subsequent Map commands)
            SubnetMapperTranID = myLNBase.GetTransNum();

            //send the enumerate subnet map cmd
            myLNBase.EnumerateSubnetViewMapStartCmd(SubnetMapperTranID, theSubnetID, theSubnetOption);
        }

        /// <summary>
        /// Stops the subnet mapper
        /// </summary>
        /// <returns></returns>
        public void StopSubnetMapper()
        {
            // Uses the transaction recorded by the last StartSubnetMapper, or the initial 999 if
            // none was started; no listening check is made.
            myLNBase.EnumerateSubnetViewMapStopCmd(SubnetMapperTranID);
        }

        /// <summary>
        /// Adds a subnet/view to the LN200
        /// </summary>
        /// <param name="theSubnetXML"></param>
        public void AddSubnet(string theSubnetXML)
        {
            // Each add gets its own transaction number, which is not kept, so the reply cannot be
            // matched back here.
            myLNBase.AddSubnetViewCmd(myLNBase.GetTransNum(), theSubnetXML);
        }

        /// <summary>
        /// Modifies and existing or adds a new subnet
        /// </summary>
        /// <param name="theSubnetID"></param>
        /// <param name="theSubnetXML"></param>
        public void ModifySubnet(uint theSubnetID, string theSubnetXML)
        {
            // As with add, the transaction number is used once and not stored.
            myLNBase.ChangeSubnetViewCmd(myLNBase.GetTransNum(), theSubnetID, theSubnetXML);
        }

        /// <summary>
        /// Removes a subnet from the LN200
        /// </summary>
        /// <param name="theSubnetID">Subnet to remove</param>
        public void RemoveSubnet(uint theSubnetID)
        {
            // The transaction is not stored here; OnSubnetRemoved reports it from the reply so
            // callers can match their request.
            myLNBase.RemoveSubnetViewCmd(myLNBase.GetTransNum(), theSubnetID);
        }

        #region EventHandlers
        /// <summary>
        /// Every enumeration notification replaces LatestEnumeration wholesale with the server's
        /// list; the AddSubnet/RemoveSubnet/RenameSubnet helpers on SubnetEnumeration are not used
        /// here.
        /// </summary>
        private void LNBase_OnEnumerateSubnetViewsNotification(object sender, MsgTransEventArgs args)
        {
            //mark the enumerator listening as true
            EnumeratorListening = true;

            //transform the message into a subnet enum class
            LatestEnumeration = new SubnetEnumeration(args);

            //create the event args...
            SubnetListEventArgs theCallArgs = new SubnetListEventArgs();

            //...add the sub enum...
            theCallArgs.theSubEnum = LatestEnumeration;

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerEnumeratorStart(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerEnumeratorStart), theCallArgs);
            }
        }

        /// <summary>
        /// An event to indicate that the subnet view enumerator was started
        /// </summary>
        public event EventHandler<SubnetListEventArgs> OnEnumeratorStarted;
        /// <summary>
        /// Takes object so it can serve both as a direct call and as a SendOrPostCallback for
        /// SynchronizationContext.Post.
        /// </summary>
        void TriggerEnumeratorStart(object state)
        {
            // Null-conditional invoke, so nothing happens when no handler is attached.
            OnEnumeratorStarted?.Invoke(this, (SubnetListEventArgs)state);
        }

        /// <summary>
        /// Only code 2 maps to a client-requested stop; every other code, not just an invalid
        /// transaction, gets the invalid-transaction text.
        /// </summary>
        private void LNBase_OnEnumerateSubnetViewsStoppedNotification(object sender, MsgTransEventArgs args)
        {
            //mark listening as false
            EnumeratorListening = false;

            //move the message to the body
            args.msg.SetPositionToBody();

            //the first parm is the transaction
            args.msg.ReadUInt31();

            //the second parm is the code that defines the reason the enumeration stopped (the request code is reserved for the server)
            uint theCode = args.msg.ReadUInt31();

            //create the default string
            string theString = "Client-requested Stop";

            //determine what the code is and set the string accordingly
            if (theCode != 2) theString = "Invalid Transaction ID specified by Client";

            //create the event args...
            ReasonEventArgs theCallArgs = new ReasonEventArgs(theCode, theString);

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerEnumeratorStop(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerEnumeratorStop), theCallArgs);

            }
        }
        /// <summary>
        /// Raised on the thread that built the client, or posted to the context captured at
        /// connect if there is one.
        /// </summary>
        public event EventHandler<ReasonEventArgs> OnEnumeratorStopped;

        /// <summary>
        /// Signature matches SendOrPostCallback so it can be posted as well as called directly.
        /// </summary>
        void TriggerEnumeratorStop(object state)
        {
            OnEnumeratorStopped?.Invoke(this, (ReasonEventArgs)state);
        }

        /// <summary>
        /// The body is transaction, then a 4-byte length, then that many UTF-8 bytes of XML.
        /// </summary>
        private void LNBase_OnMonitorSubnetViewNotification(object sender, MsgTransEventArgs args)
        {
            //indicate that monitoring is currently active
            MonitorListening = true;

            // Reading from the body start makes the parse independent of where earlier readers
            // left the message position.
            args.msg.SetPositionToBody();
            // The transaction is skipped; notifications are not checked against
            // SubnetMonitorTranID.
            args.msg.ReadUInt31(); //remove the transaction ID

            //length of the string to follow
            uint theByteArraylength = args.msg.ReadUInt4();

            //records the byte array
            byte[] theByteArray = args.msg.ReadByteArray((int)theByteArraylength);

            //generate the xml string
            XMLEventArgs theCallArgs = new XMLEventArgs(System.Text.Encoding.UTF8.GetString(theByteArray));

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerMonitorStart(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerMonitorStart), theCallArgs);
            }
        }
        /// <summary>
        /// Carries the monitored subnet's XML text as decoded from UTF-8.
        /// </summary>
        public event EventHandler<XMLEventArgs> OnMonitorStarted;
        /// <summary>
        /// Matches SendOrPostCallback so it can be posted to MainThreadContext.
        /// </summary>
        void TriggerMonitorStart(object state)
        {
            // Nothing is raised when no handler is attached.
            OnMonitorStarted?.Invoke(this, (XMLEventArgs)state);
        }

        /// <summary>
        /// Codes here differ from the enumerator stop: 1 is an invalid transaction, 3 a deleted
        /// subnet, and any other value is reported as a client-requested stop.
        /// </summary>
        private void LNBase_OnMonitorSubnetViewStoppedNotification(object sender, MsgTransEventArgs args)
        {
            //mark listening as false
            MonitorListening = false;

            //move the message to the body
            args.msg.SetPositionToBody();

            //the first parm is the transaction
            args.msg.ReadUInt31();

            //the second parm is the code that defines the reason the enumeration stopped (the request code is reserved for the server)
            uint theCode = args.msg.ReadUInt31();

            //determine what the code is and set the string accordingly
            ReasonEventArgs theCallArgs = new ReasonEventArgs(theCode, "Client-requested Stop");

            // The default args are replaced only for codes 3 and 1.
            if (theCode == 3) theCallArgs = new ReasonEventArgs(theCode, "Monitored Subnet was deleted");
            else if (theCode == 1) theCallArgs = new ReasonEventArgs(theCode, "Invalid Transaction ID specified by Client");

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerMonitorStop(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerMonitorStop), theCallArgs);

            }
        }
        /// <summary>
        /// Delivered on the constructing thread or posted to the context captured at connect if
        /// there is one.
        /// </summary>
        public event EventHandler<ReasonEventArgs> OnMonitorStopped;
        /// <summary>
        /// Matches SendOrPostCallback so it can be posted or called directly.
        /// </summary>
        void TriggerMonitorStop(object state)
        {
            // Skipped when no handler is attached.
            OnMonitorStopped?.Invoke(this, (ReasonEventArgs)state);
        }

        /// <summary>
        /// Each device in the body is Type and ID (4-byte), a Unicode name and a Level, read in
        /// that order for theDevCount entries.
        /// </summary>
        private void LNBase_OnEnumerateSubnetViewMapNotification(object sender, MsgTransEventArgs args)
        {
            //mark the enum map to true
            MapperListening = true;

            //move the message to the body
            args.msg.SetPositionToBody();

            //the first parm is the transaction
            args.msg.ReadUInt31();

            //the second parm is the count of devices
            uint theDevCount = args.msg.ReadUInt31();

            //create a master subnet class
            Subnet theSubnet = new Subnet();
            // The loop reads exactly theDevCount devices; a count of 0 yields an empty subnet
            // still flagged as mapped.
            for (int i = 0; i < theDevCount; i++)
            {
                //create a device class...
                SubnetDevice theDevice = new SubnetDevice();

                //. . .and fill it with the device attributes
                theDevice.Type = args.msg.ReadUInt4();
                // The read order must match the server's field layout; reordering shifts every
                // later field.
                theDevice.ID = args.msg.ReadUInt4();
                // The name is variable length, so it must be read before Level.
                theDevice.Name = args.msg.ReadUnicodeString();

                // Level is read as a 31-bit value, unlike Type and ID.
                theDevice.Level = args.msg.ReadUInt31();

                //add it to the subnet
                theSubnet.Devices.Add(theDevice);
            }

            //set the map as true indicating that the data was successfully obtained
            theSubnet.Map = true;

            //create the event args...
            SubnetEventArgs theCallArgs = new SubnetEventArgs();

            //...add the subnet...
            theCallArgs.theSubnet = theSubnet;

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerMapperStart(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerMapperStart), theCallArgs);
            }
        }
        /// <summary>
        /// Raised on the constructing thread, or posted to the context captured at connect if
        /// there is one.
        /// </summary>
        public event EventHandler<SubnetEventArgs> OnMapperStarted;

        /// <summary>
        /// Matches SendOrPostCallback so it can be posted as well as called.
        /// </summary>
        void TriggerMapperStart(object state)
        {
            // Nothing is raised without a handler.
            OnMapperStarted?.Invoke(this, (SubnetEventArgs)state);
        }

        /// <summary>
        /// The mapper has its own code table: 1 to 4 have specific texts and any other value is
        /// reported as unknown.
        /// </summary>
        private void LNBase_OnEnumerateSubnetViewMapStoppedNotification(object sender, MsgTransEventArgs args)
        {
            //mark listening as false
            MapperListening = false;

            //move the message to the body
            args.msg.SetPositionToBody();

            //the first parm is the transaction
            args.msg.ReadUInt31();

            //the second parm is the code that defines the reason the enumeration was stopped
            uint theCode = args.msg.ReadUInt31();
            //create the default string
            string theString = "Client-requested Stop";

            //create the return args with default settings for the client requested stop
            ReasonEventArgs theCallArgs = new ReasonEventArgs(theCode, theString);

            //determine what the code is and set the string accordingly (recieved only when unsolicited stop)
            switch (theCode)
            {
                // The args built above with the default text are discarded; theString is always
                // reassigned by this switch.
                case 1://invalid transaction
                    theString = "Invalid Transaction Number specified (EnumerateViewMapStart/959)";
                    break;
                case 2://invalid subnet ID
                    theString = "Invalid Subnet/View ID specified (EnumerateViewMapStart/959)";
                    break;
                case 3://subnet deleted
                    theString = "Specified Subnet/View has been deleted (EnumerateViewMapStart/959)";
                    break;
                case 4://client requested stop
                    theString = "Client-requested Stop (EnumerateViewMapStop/961)";
                    break;
                default:
                    theString = "Unknown code returned (EnumerateViewMapStopped/962)";
                    break;
            }

            //and also recreate the event args
            theCallArgs = new ReasonEventArgs(theCode, theString);

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerMapperStop(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerMapperStop), theCallArgs);

            }
        }
        /// <summary>
        /// Delivered on the constructing thread or posted to the captured context if there is one.
        /// </summary>
        public event EventHandler<ReasonEventArgs> OnMapperStopped;
        /// <summary>
        /// Matches SendOrPostCallback so it can be posted or called directly.
        /// </summary>
        void TriggerMapperStop(object state)
        {
            // Skipped when no handler is attached.
            OnMapperStopped?.Invoke(this, (ReasonEventArgs)state);
        }

        #region Add/Remove/Change
        /// <summary>
        /// Add acks are consumed without raising any event.
        /// </summary>
        private void LNBase_OnAddSubnetViewAck(object sender, MsgTransEventArgs args)
        {
            //just in case anyone is asking
        }

        /// <summary>
        /// Change acks are consumed without raising any event.
        /// </summary>
        private void LNBase_OnChangeSubnetViewAck(object sender, MsgTransEventArgs args)
        {
            //just in case anyone is asking
        }

        /// <summary>
        /// The reply's transaction and state are passed on raw; this client does not interpret the
        /// state value.
        /// </summary>
        private void LNBase_OnRemoveSubnetViewAck(object sender, MsgTransEventArgs args)
        {
            //reassign the message to the body and get the transaction
            args.msg.SetPositionToBody();
            // This transaction is the one AddSubnet/RemoveSubnet generated, letting callers match
            // the reply.
            uint theTrans = args.msg.ReadUInt31();

            //extract the remove state from the message
            uint theState = args.msg.ReadUInt31();

            //create the event args
            TransRespEventArgs theCallArgs = new TransRespEventArgs(theTrans, theState);

            //determine whether or not the subnet is running on the main thread
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadID || MainThreadContext == null)
            {
                //..and call the trigger method for enumerator list including parameters.
                TriggerSubnetRemoved(theCallArgs);
            }
            else
            {
                //it must be a subthread - post it back
                MainThreadContext.Post(new System.Threading.SendOrPostCallback(TriggerSubnetRemoved), theCallArgs);
            }
        }
        /// <summary>
        /// The only event for the add/change/remove commands.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnSubnetRemoved;

        /// <summary>
        /// Matches SendOrPostCallback so it can be posted or called directly.
        /// </summary>
        void TriggerSubnetRemoved(object state)
        {
            // Nothing happens without a handler.
            OnSubnetRemoved?.Invoke(this, (TransRespEventArgs)state);
        }
        #endregion
        #endregion

    }
}
