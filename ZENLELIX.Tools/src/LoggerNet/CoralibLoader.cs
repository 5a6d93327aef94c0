/*
 * Wraps the native coralib3.dll as one shared instance that starts and stops its server, reads and
 * writes its settings, and carries one messaging connection. Settings properties pass straight
 * through to paired native get and set calls; the string getters hand the DLL a 256-byte buffer
 * and return the marshaled text. StartServer and StartServerPaused register the stop hook, start
 * the server and report failures through OnError. StartConnection must run before SendMessage,
 * because it stores the connection ID that SendMessage forwards on. Incoming native messages are
 * copied into managed arrays and handed to EnqueueMessage from the MessageQueue base.
 */
using ZENLELIX.Tools.Messaging;
using System;
using System.Runtime.InteropServices;

namespace ZENLELIX.Tools.LoggerNet
{
    /// <summary>
    /// Singleton wrapper over the native coralib3.dll: server start and stop, directory and IP
    /// settings, and one messaging connection whose callbacks are queued through MessageQueue.
    /// </summary>
    public class CoralibLoader : MessageQueue, IServerRunner
    {
        #region Delegate Definitions
        /// <summary>
        /// The native library calls this with a raw body pointer that is only read during the call,
        /// so messageCallback copies the bytes before returning.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        unsafe delegate uint MessageCallbackDelegate(uint connectionID, uint eventID, uint messageBodyLength, void* messageBody);
        /// <summary>
        /// Takes and returns nothing; an instance is handed to cora_register_stop_hook.
        /// </summary>
        delegate void ServerStoppedDelegate();
        #endregion

        #region External Methods
        /// <summary>
        /// With no CharSet given, string parameters are marshaled as ANSI text.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_working_directory")]
        static extern int cora_set_working_directory(string workingDirectory);

        /// <summary>
        /// Each directory getter takes a caller-supplied buffer and its capacity, and the result
        /// comes back marshaled as a string.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_working_directory")]
        static extern string cora_get_working_directory(IntPtr buffer, uint max_len);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_app_directory")]
        static extern int cora_set_app_directory(string appDirectory);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_app_directory")]
        static extern string cora_get_app_directory(IntPtr buffer, uint max_len);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_log_file_directory")]
        static extern int cora_set_log_file_directory(string logFileDir);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_log_file_directory")]
        static extern string cora_get_log_file_directory(IntPtr buffer, uint max_len);

        /// <summary>
        /// Returns a pointer to a native string that the Version property reads with
        /// PtrToStringAnsi.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_version")]
        static extern IntPtr cora_get_version();

        /// <summary>
        /// A bool here is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_should_enforce_security")]
        static extern void cora_set_should_enforce_security(bool shouldEnforce);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_should_enforce_security")]
        static extern bool cora_get_should_enforce_security();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_should_support_ip")]
        static extern void cora_set_should_support_ip(bool shouldSupportIp);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_should_support_ip")]
        static extern bool cora_get_should_support_ip();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_ip_port")]
        static extern void cora_set_ip_port(uint tcpPort);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_ip_port")]
        static extern uint cora_get_ip_port();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_ip_bind_address")]
        static extern void cora_set_ip_bind_address(string address);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_ip_bind_address")]
        static extern string cora_get_ip_bind_address(IntPtr buffer, uint max_len);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_use_default_creation_map")]
        static extern void cora_use_default_creation_map();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_set_lgrnet_plus_mode")]
        static extern void cora_set_lgrnet_plus_mode(bool plusMode);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_lgrnet_plus_mode")]
        static extern bool cora_get_lgrnet_plus_mode();

        /// <summary>
        /// Nonzero means started; IsServerRunning tests for != 0.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_server_is_started")]
        static extern int cora_server_is_started();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_build_date")]
        static extern IntPtr cora_get_build_date();

        /// <summary>
        /// Returns 0 on failure; the start methods then read the reason through
        /// cora_get_start_server_error.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_start_server")]
        static extern int cora_start_server();

        /// <summary>
        /// The calling convention is given explicitly to match the convention of the stop-hook
        /// delegate.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_register_stop_hook", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        static extern int cora_register_stop_hook(ServerStoppedDelegate callback);


        /// <summary>
        /// Writes the last start failure text into the supplied buffer, up to length bytes.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_get_start_server_error")]
        static extern string cora_get_start_server_error(IntPtr reason, uint length);

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_start_server_without_automation")]
        static extern int cora_start_server_without_automation();

        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_stop_server")]
        static extern void cora_stop_server();

        /// <summary>
        /// Returns the connection ID kept in ConnectionID; the callback receives every incoming
        /// message for the connection.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_start_connection", CallingConvention = CallingConvention.StdCall)]
        static extern uint cora_start_connection(MessageCallbackDelegate callback);

        /// <summary>
        /// Sends a body of messageBodyLength bytes at messageBody on the given connection and
        /// event.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_messaging_call_forward")]
        static extern unsafe int cora_messaging_call_forward(uint connectionID, uint eventID, uint messageBodyLength, void* messageBody);

        /// <summary>
        /// The two values are device type codes; the int result is cast to AddRelationResponse by
        /// AddRelation.
        /// </summary>
        [DllImport(CoralibLoader._dllLocation, EntryPoint = "cora_add_relation")]
        static extern int cora_add_relation(uint parent_type, uint child_type);
        #endregion
        
        /// <summary>
        /// Kept in a field so the delegate passed to cora_register_stop_hook is not
        /// garbage-collected while native code still holds it.
        /// </summary>
        ServerStoppedDelegate stoppedDelegate = new ServerStoppedDelegate(ServerStopped);
        /// <summary>
        /// Being private, it can only be reached through Instance.
        /// </summary>
        private CoralibLoader()
        { }

        #region Public Variables

        /// <summary>
        /// Also serves as the DllImport library name through _dllLocation, so the DLL is found by
        /// the normal load search.
        /// </summary>
        public const string FileName = "coralib3.dll";
        #endregion 

        #region Event Handlers
        /// <summary>
        /// A public delegate field rather than an event, so handlers are attached with += on the
        /// field itself.
        /// </summary>
        public System.EventHandler<ReasonEventArgs> OnError;
        #endregion

        #region Instance
        /// <summary>
        /// Volatile so that a thread reading Instance sees the reference another thread stored.
        /// </summary>
        static volatile CoralibLoader instance;
        public static CoralibLoader Instance
        {
            get
            {
                // The null check and creation are not locked, so two threads arriving at once can
                // each create an instance.
                if (instance == null)
                {
                    instance = new CoralibLoader();
                }
                return instance;
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; otherwise it wraps the code and text in
        /// ReasonEventArgs.
        /// </summary>
        void doOnError(UInt32 reasonCode, string reason)
        {
            if (OnError != null)
                OnError(this, new ReasonEventArgs(reasonCode, reason));
        }
        #endregion

        #region Private Members
        const string _dllLocation = FileName;
        /// <summary>
        /// The stop hook target is empty, so a server stop has no managed effect here.
        /// </summary>
        static void ServerStopped()
        {
        }

        /// <summary>
        /// Held for the same reason as stoppedDelegate; it stays null until StartConnection runs.
        /// </summary>
        private MessageCallbackDelegate _messageDelegate;
        /// <summary>
        /// Backing field for ConnectionID; it is 0 until StartConnection assigns it.
        /// </summary>
        uint _connectionID;
        #endregion

        /// <summary>
        /// Both enum values are cast to uint, and the native int is cast straight to
        /// AddRelationResponse, so a return outside that enum's defined values passes through
        /// unchanged.
        /// </summary>
        public AddRelationResponse AddRelation(LgrNetDeviceType parentType, LgrNetDeviceType childType)
        {
            return (AddRelationResponse)cora_add_relation((uint)parentType, (uint)childType);
        }

        public string ApplicationDirectory
        {
            get
            {
                // Each read allocates a 256-byte native buffer with AllocHGlobal that is not freed
                // here.
                uint bufferSize = 256;

                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
                return cora_get_app_directory(buffer, bufferSize);
            }
            // The setter's native int result is discarded, so a rejected directory is not
            // reported.
            set { cora_set_app_directory(value); }
        }

        /// <summary>
        /// Read-only, because the DLL exposes no setter for this value.
        /// </summary>
        public string BuildDate
        {
            // The returned string is copied from a native ANSI string that the DLL owns.
            get { return Marshal.PtrToStringAnsi(cora_get_build_date()); }
        }

        public bool EnforceSecurity
        {
            get { return cora_get_should_enforce_security(); }
            set { cora_set_should_enforce_security(value); }
        }


        /// <summary>
        /// Uses the same 256-byte buffer pattern as ApplicationDirectory.
        /// </summary>
        public string IPBindAddress
        {
            get
            {
                uint bufferSize = 256;

                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
                return cora_get_ip_bind_address(buffer, bufferSize);
            }
            set { cora_set_ip_bind_address(value); }
        }

        /// <summary>
        /// Passes the TCP port to the native setting unchanged; no range is checked here.
        /// </summary>
        public uint IPPort
        {
            get { return cora_get_ip_port(); }
            set { cora_set_ip_port(value); }
        }

        /// <summary>
        /// Uses the same 256-byte buffer pattern as the other directory getters.
        /// </summary>
        public string LogFileDirectory
        {
            get
            {
                uint bufferSize = 256;

                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
                return cora_get_log_file_directory(buffer, bufferSize);
            }
            set { cora_set_log_file_directory(value); }
        }

        public bool LNPlusMode
        {
            get { return cora_get_lgrnet_plus_mode(); }
            set { cora_set_lgrnet_plus_mode(value); }
        }

        public bool ShouldSupportIP
        {
            get { return cora_get_should_support_ip(); }
            set { cora_set_should_support_ip(value); }
        }

        public string Version
        {
            get
            {
                return Marshal.PtrToStringAnsi(cora_get_version());
            }
        }

        public string WorkingDirectory
        {
            get
            {
                uint bufferSize = 256;

                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
                return cora_get_working_directory(buffer, bufferSize);
            }
            set { cora_set_working_directory(value); }
        }

        /// <summary>
        /// Starts the server through cora_start_server_without_automation. The stop hook is
        /// registered first so a stop is seen even when start fails.
        /// </summary>
        public void StartServerPaused()
        {
            // The check and the start are separate native calls, so a start from another thread in
            // between is not caught here.
            if (IsServerRunning == false)
            {
                cora_register_stop_hook(stoppedDelegate);
                // A return of 0 means failure; the reason is read back and raised through OnError
                // with code 0.
                if (cora_start_server_without_automation() == 0)
                {
                    // Error text longer than the 256-byte buffer is limited by the length passed
                    // to the DLL.
                    uint bufferSize = 256;
                    string error = cora_get_start_server_error(Marshal.AllocHGlobal((int)bufferSize), bufferSize);

                    doOnError(0, error);
                }
            }
            else
            {
                // Starting twice is reported through OnError rather than thrown.
                doOnError(0, "server already started");
            }
        }

        /// <summary>
        /// Follows the same flow as StartServerPaused but starts through cora_start_server.
        /// </summary>
        public void StartServer()
        {
            if (IsServerRunning == false)
            {
                cora_register_stop_hook(stoppedDelegate);
                if (cora_start_server() == 0)
                {
                    uint bufferSize = 256;
                    string error = cora_get_start_server_error(Marshal.AllocHGlobal((int)bufferSize), bufferSize);

                    doOnError(0, error);
                }
            }
            else
            {
                doOnError(0, "server already started");
            }
        }

        /// <summary>
        /// Stopping a server that is not running does nothing and, unlike a second start, raises no
        /// OnError.
        /// </summary>
        public void StopServer()
        {
            if (IsServerRunning == true)
            {
                cora_stop_server();
            }


        }

        /// <summary>
        /// Forwards to the native default creation map with no arguments and no result.
        /// </summary>
        public void UseDefaultCreationMap()
        {
            cora_use_default_creation_map();
        }

        /// <summary>
        /// Queries the DLL on every read, so the value is never cached.
        /// </summary>
        public bool IsServerRunning
        {
            get
            {
                return cora_server_is_started() != 0;
            }
        }

        #region IConnection
        public unsafe void StartConnection()
        {
            // Created once and held in a field so the native callback pointer stays valid for the
            // life of the connection.
            if (_messageDelegate == null)
                _messageDelegate = messageCallback;
            // Only one connection ID is kept; calling this again replaces the ID used by
            // SendMessage.
            ConnectionID = cora_start_connection(_messageDelegate);
        }

        /// <summary>
        /// Returns what EnqueueMessage returns.
        /// </summary>
        unsafe uint messageCallback(uint connectionID, uint eventID, uint messageBodyLength, void* messageBody)
        {
            // The body is copied into managed memory before the native pointer goes out of scope;
            // a zero length gives an empty array.
            Byte[] messageBodyCopy = new Byte[messageBodyLength];

            if (messageBodyLength > 0)
            {
                // For example, a length of 12 copies 12 bytes from the native pointer into the new
                // array.
                Marshal.Copy((IntPtr)messageBody, messageBodyCopy, 0, (int)messageBodyLength);
            }

            // The value returned here goes back to the native library as the callback's result.
            return EnqueueMessage(messageBodyCopy, connectionID, eventID);
        }

        /// <summary>
        /// Set only by StartConnection; callers can read it but not change it.
        /// </summary>
        public uint ConnectionID
        {
            get { return _connectionID; }
            private set { _connectionID = value; }
        }

        /// <summary>
        /// GetSendableMessage supplies the bytes; with the server running, they are copied to
        /// unmanaged memory for the native forward call.
        /// </summary>
        public override unsafe void SendMessage(ZenlelixMsg msg)
        {
            byte[] sendableMessage = msg.GetSendableMessage();

            // When the server is not running the message is dropped silently.
            if (this.IsServerRunning)
            {
                unsafe
                {
                    // The native copy is freed once the forward call has returned.
                    IntPtr uArray = Marshal.AllocHGlobal(sendableMessage.Length);
                    // The native call needs a pointer to unmanaged memory, so the managed bytes
                    // are copied there first.
                    Marshal.Copy(sendableMessage, 0, uArray, sendableMessage.Length);
                    // Every outgoing message is sent with event ID 1.
                    uint eventId = 1;
                    // Uses the ID from the last StartConnection; if StartConnection never ran, the
                    // ID is 0, and the native result is ignored.
                    cora_messaging_call_forward(this._connectionID, eventId, (uint)sendableMessage.Length, (void*)uArray);
                    Marshal.FreeHGlobal(uArray);
                }
            }
        }
        #endregion
    }
}
