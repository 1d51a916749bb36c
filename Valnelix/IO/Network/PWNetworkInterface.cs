/*
 * Manages one controller network reached through a serial port. It owns the port wrapper, a
 * receive-buffer thread and a request queue, and keeps a lazily loaded dictionary of known modules
 * keyed by MAC id. Port bytes go to the receive buffer, whose decoded commands come back to
 * _ReceiveBuffer_OnCommandReceived. Join requests, announce-awake, broadcast-group replies,
 * module-joined and sense reports are answered or raised as events there; all other commands go to
 * OnCommandReceived. Outgoing requests are built by the command factory, and queued ones are
 * tracked in a static weak-reference table. Assigning a different base version rebuilds the queue
 * and receive-buffer implementation, so the receive buffer must exist first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Valnelix.IO.Workers;
using Valnelix.IO.Communication;
using Valnelix.IO.Queue;
using Valnelix.IO.Data;
using Valnelix.IO.Results;
using Valnelix.IO.Exceptions;

using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A class that represents an IP 20MW / Stick network
    /// </summary>
    public class PWNetworkInterface : PWModuleInterface
    {
        #region Events
        /// <summary>
        /// Raised only for received commands whose interface is none of the five handled in
        /// _ReceiveBuffer_OnCommandReceived, with the receive buffer as sender.
        /// </summary>
        internal event EventHandler<CommandReceivedEventArgs> OnCommandReceived;
        /// <summary>
        /// Re-raised with this network as sender for every raw-data event of the current port
        /// wrapper, while the handler is attached.
        /// </summary>
        internal event EventHandler<RawDataReceivedEventArgs> OnRawDataReceived;
        /// <summary>
        /// An event that is invoked by a module requesting the network to join. An eventhandler can allow the module to join the network
        /// </summary>
        public event EventHandler<PWRequestJoinPermissionEventArgs> RequestJoinPermission;
        #endregion Events

        #region Private Members
        /// <summary>
        /// Per-module-type settings, created on first request by Settings and then reused, so every
        /// caller asking for one type gets the same instance.
        /// </summary>
        private Dictionary<PWModuleType, PWModuleSettings> _settings = new Dictionary<PWModuleType, PWModuleSettings>();

        /// <summary>
        /// When true, a join request from a MAC already in the module list is allowed without
        /// raising RequestJoinPermission.
        /// </summary>
        private bool _autoAllowKnownModulesToJoin = true;
        /// <summary>
        /// Guards _modules: its lazy creation, adds, removes, lookups and snapshot copies all lock
        /// this object. Monitor locks are re-entrant, so nested use on one thread does not block.
        /// </summary>
        private object _LoadlockObject = new object();
        /// <summary>
        /// Stays null until Modules is first read, which creates it and fills it from storage.
        /// </summary>
        private Dictionary<ulong, PWModuleInterface> _modules;
        /// <summary>
        /// Replaced by SetNewPort and cleared by ReleaseCurrentPort and Dispose, always under
        /// _lock.
        /// </summary>
        private PWAbstractSerialInterface _SerialInterface;
        /// <summary>
        /// Built by SetProtocolVersion for base major 1 or 2 and stopped before each rebuild;
        /// EnqueueRequest returns false while it is null.
        /// </summary>
        private PWRequestQueue _RequestQueue;
        /// <summary>
        /// Created once in Initialise and swapped to a version-specific implementation by
        /// SetProtocolVersion.
        /// </summary>
        private PWReceiveBufferThread _ReceiveBuffer;

        /// <summary>
        /// True while the controller reports its stack up. Stack-status and ownership replies set
        /// it; a public-network-info request waiting for its response and a successful image
        /// activation clear it.
        /// </summary>
        private bool _stackIsUp;

        /// <summary>
        /// Cached network-controller module, found lazily by NCModule. It is set back to null at
        /// each place the controller is removed from the list.
        /// </summary>
        private PWModuleInterface _NC;
        private PWSendingMode _SendingMode;
        /// <summary>
        /// Serialises replacing, closing and releasing the serial wrapper, so handler attach and
        /// detach never interleave with a swap.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Null until a base version is applied; BaseVersion reports 1.0 while it is null.
        /// </summary>
        private PWSimpleVersion _baseVersion;
        #endregion Private Members

        private delegate void SimpleMethodInvoker();
        private delegate void SwitchBaseVersionDelegate(PWSimpleVersion pvVersion);

        public object EventLock
        {
            // Returns the same object for the life of the instance.
            get { return _eventLock; }
        }

        private object _eventLock = new object();


        /// <summary>
        /// Returns the settings for one module type, creating them if the type has no entry or a
        /// null entry. Null is returned only if the dictionary itself is null.
        /// </summary>
        public PWModuleSettings Settings(PWModuleType pvModuleType)
        {
            if (this._settings == null)
            {
                return null;
            }

            // The queue, receive and caller threads all ask for settings, so the filling is locked.
            lock (this._settings)
            {
                // A null value stored under the key is replaced just like a missing key, so
                // callers never receive null for a known type.
                if (!this._settings.ContainsKey(pvModuleType) || this._settings[pvModuleType] == null)
                {
                    this._settings[pvModuleType] = new PWModuleSettings(pvModuleType);
                }

                return this._settings[pvModuleType];
            }
        }

        #region public methods
        /// <summary>
        /// Gets the Module with the specified mac address. Returns null if module not part of the network
        /// </summary>
        public PWModuleInterface this[ulong macId]
        {
            get
            {
                // Delegates to GetModuleByMacId, so asking for this network's own MAC returns the
                // network itself rather than a list entry.
                return GetModuleByMacId(macId);
            }
        }

        internal long LastPreparedImageSize { get; set; }



        /// <summary>
        /// Gets the network controller. Null if not known
        /// </summary>
        public PWModuleInterface NCModule
        {
            get
            {
                // Scans for the first module typed NC and caches it. With none found nothing is
                // cached, so each read scans again until a controller is added. Dictionary order
                // is not defined, so if several modules were typed NC, which one is cached is not
                // fixed.
                if (this._NC == null)
                {
                    lock (this._LoadlockObject)
                    foreach (PWModuleInterface module in this.Modules.Values)
                    {
                        if (module.ModuleType == PWModuleType.NC)
                        {
                            this._NC = module;
                            return module;
                        }
                    }

                    return null;
                }

                return this._NC;

            }
        }

        public PWSimpleVersion BaseVersion
        {
            get
            {
                // A null stored version reads as 1.0, so code that checks Major treats an unknown
                // controller as 1.x.
                if (this._baseVersion == null)
                {
                    return new PWSimpleVersion(1, 0);
                }
                return this._baseVersion;
            }
            internal set
            {
                // Acts only when the new value differs from the stored one under !=. Assigning the
                // same version does not cancel or rebuild anything.
                if (this._baseVersion != value)
                {
                    PWSimpleVersion oldVersion = this._baseVersion;
                    this._baseVersion = value;
                    // Reads through the property after storing, so a null value counts as 1.0 here
                    // and forces serial mode.
                    if (this.BaseVersion.Major < 2)
                    {
                        // Set before the queue is rebuilt below, so parallel mode never carries
                        // over into a 1.x queue.
                        this.SendingMode = PWSendingMode.Serial;
                    }

                    // String.Format prints a null old version as empty text, which is what the
                    // first switch after construction shows.
                    this.LogMessage(String.Format("Switching from {0} to {1}",
                            oldVersion, value), PWMessageType.IOMessage);

                    // Cancels this network's requests, rebuilds the queue and receive-buffer
                    // implementation, and stores the version again.
                    this.SetProtocolVersion(value);

                    this.LogMessage(String.Format("Switching from {0} to {1} done",
                            oldVersion, value), PWMessageType.IOMessage);
                }
            }
        }

        /// <summary>
        /// Indicates if network modules already known to the network should be automaticly allowed to join
        /// </summary>
        public bool AutoAllowKnownModulesToJoin
        {
            get
            {
                return _autoAllowKnownModulesToJoin;
            }
            set
            {
                _autoAllowKnownModulesToJoin = value;
            }
        }

        #endregion public methods

        /// <summary>
        /// Loaded lazily from storage on first access, under its own lock. Storage is skipped while
        /// MacId is 0 or all bits set (ulong.MaxValue), so an unknown controller gets an empty
        /// list. That empty list is then cached and never reloaded, even after MacId changes. Any
        /// load error clears the list, so the list is either fully loaded or empty. Creation, and
        /// the adds, removes and walks of this class, take the same lock.
        /// </summary>
        internal Dictionary<ulong, PWModuleInterface> Modules
        {
            get
            {
                lock (this._LoadlockObject)
                {
                    if (this._modules == null)
                    {
                        this._modules = new Dictionary<ulong, PWModuleInterface>();
                        if (PWNetworks.Instance.Storage != null &&
                            this.MacId != 0 &&
                            this.MacId != ulong.MaxValue)
                        {
                            try
                            {
                                // Each stored record becomes a module instance added through
                                // AddModule. AddModule reads Modules again, but _modules is
                                // already non-null and the lock is re-entrant, so no second load
                                // starts.
                                IList<PWModuleData> networks = PWNetworks.Instance.Storage.GetModulesByNetwork(this.MacId);
                                foreach (PWModuleData module in networks)
                                {
                                    PWModuleInterface toAdd = PWModuleInterface.CreateModuleInstance(this, module);
                                    this.AddModule(toAdd);
                                }
                            }
                            catch (ArgumentNullException arg)
                            {
                                //Empty the dictionary
                                this._modules.Clear();
                                // ArgumentNullException is caught before ArgumentException because
                                // it derives from it. In every branch the partly filled list is
                                // cleared, so a failed load leaves an empty list rather than a
                                // partial one.
                                this.LogMessage("Unable to add item to the dictionary, key is null\r\n" + arg.Message, PWMessageType.HostDataException);
                            }
                            catch (ArgumentException arg)
                            {
                                //Empty the dictionary
                                this._modules.Clear();
                                this.LogMessage("Unable to add item to the dictionary, element with same key already exists\r\n" + arg.Message, PWMessageType.HostDataException);
                            }
                            catch (Exception exc)
                            {
                                //Empty the dictionary
                                this._modules.Clear();
                                this.LogMessage("Error loading modules for: " + Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(this.MacId) + " " + exc.Message, PWMessageType.HostDataException);
                            }
                        }
                    }
                }
                // Returned outside the lock. Callers that enumerate or mutate it take
                // _LoadlockObject themselves, as the methods of this class do.
                return this._modules;
            }
        }

        public bool StackIsUp
        {
            // Cached flag only; no request is sent when it is read.
            get { return this._stackIsUp; }
        }

        public IList<PWModuleInterface> ModuleList
        {
            get
            {
                // Copies the module values under the lock, then appends this network last. For
                // example, three known modules give a four-item list whose last item is the
                // network itself.
                List<PWModuleInterface> toReturn;
                lock (this._LoadlockObject)
                    toReturn = new List<PWModuleInterface>(this.Modules.Values);
                toReturn.Add(this);
                return toReturn;
            }
        }

        public int ModuleCount
        {
            get
            {
                // Counts list entries only, so it is one less than ModuleList.Count, and it is
                // read without taking the lock.
                return this.Modules.Values.Count;
            }
        }

        internal void SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode pvMode)
        {
            // Switches the current wrapper's mode; ClearStickModus uses it to send raw bytes and
            // then return to default mode.
            this._SerialInterface.CommunicationMode = pvMode;
        }

        public PWSendingMode SendingMode
        {
            // The private setter is used only by the constructors, the BaseVersion setter and
            // SetSendingMode.
            get { return _SendingMode; }
            private set { _SendingMode = value; }
        }



        internal PWStackStatusResult StackStatus { get; set; }


        #region constructors
        /// <summary>
        /// Builds a network for a located port. Parallel mode is downgraded to serial for base
        /// major below 2. Initialise runs before SetNewPort so the receive buffer exists when the
        /// port starts delivering data. PortName is still null at that point, so the thread names
        /// carry no port name.
        /// </summary>
        internal PWNetworkInterface(PWPort pvPort, PWSendingMode pvSendingMode)
        {
            if (pvPort.StackStatus.MCVersion.BaseMajor < 2)
            {
                if (pvSendingMode == PWSendingMode.Parallel)
                {
                    PWNetworks.Instance.AddLogMessage(this, "Cannot set sending mode to parallel for base version 1.x. Switching to serial", PWMessageType.IOWarning);
                    pvSendingMode = PWSendingMode.Serial;
                }
            }

            this.SendingMode = pvSendingMode;
            this.Initialise(pvPort.StackStatus.MCVersion.BaseVersion);
            this.SetNewPort(pvPort);
        }


        /// <summary>
        /// Rebuilds a network from stored data without opening any port. The downgrade to serial is
        /// written back into pvData itself. MacId is assigned before LoadModuleData and before
        /// anything reads Modules, so a later lazy load uses this MAC.
        /// </summary>
        internal PWNetworkInterface(PWNetworkData pvData)
        {
            if (pvData.BaseVersion.Major < 2)
            {
                if (pvData.SendingMode != PWSendingMode.Serial)
                {
                    PWNetworks.Instance.AddLogMessage(this, "Cannot set sending mode to parallel for base version 1.x. Switching to serial", PWMessageType.IOWarning);
                    pvData.SendingMode = PWSendingMode.Serial; ;
                }
            }

            this.SendingMode = pvData.SendingMode;
            this.Initialise(pvData.BaseVersion);
            this.MacId = pvData.MacId;
            this.LoadModuleData(pvData);


        }



        /// <summary>
        /// Opens the port before Initialise, so the thread names include the port name. Any command
        /// data arriving before Initialise is dropped, because the receive handler skips a null
        /// receive buffer.
        /// </summary>
        internal PWNetworkInterface(string pvPortIdentifier, PWSimpleVersion pvProtocol)
        {
            this.SendingMode = PWSendingMode.Serial;
            this.SetNewPort(pvPortIdentifier);
            this.Initialise(pvProtocol);
        }

        private void Initialise(
            PWSimpleVersion pvProtocol)
        {

            // Marks this instance as the controller type before events and threads are set up.
            this.ModuleType = PWModuleType.MC;


            // Removing before adding keeps exactly one subscription of each handler even if
            // Initialise were run twice.
            this.AnnounceAwake -= new EventHandler<PWAnnounceAwakeEventArgs>(this.OnAnnounceAwake);
            this.SenseReport -= new EventHandler<PWSenseReportEventArgs>(OnSenseReportAwake);

            this.AnnounceAwake += new EventHandler<PWAnnounceAwakeEventArgs>(this.OnAnnounceAwake);
            this.SenseReport += new EventHandler<PWSenseReportEventArgs>(OnSenseReportAwake);

            // The receive buffer is created and started before BaseVersion is assigned, because
            // SetProtocolVersion returns early without building a queue while _ReceiveBuffer is
            // null.
            this._ReceiveBuffer = new PWReceiveBufferThread(this);
            this._ReceiveBuffer.OnCommandReceived += new EventHandler<CommandReceivedEventArgs>(this._ReceiveBuffer_OnCommandReceived);
            this._ReceiveBuffer.Start("Receive buffer " + this.PortName);



            // _baseVersion is still null here, so any non-null version counts as a change and
            // builds the matching queue.
            this.BaseVersion = pvProtocol;
        }




        private void OnSenseReportAwake(object sender, PWSenseReportEventArgs e)
        {
            // Forwards the report to the sense module's own event; this handler is subscribed in
            // Initialise.
            e.Sense.RaiseSenseReport(e);
        }

        /// <summary>
        /// Swaps to the port's identifier and then adopts its stack status. The controller entry is
        /// reconciled: a cached controller with another MAC is dropped, one is added when the stack
        /// is up and none is known, and it is dropped when the stack is down. For example, cached
        /// controller A with status reporting B and stack up removes A and adds B typed NC.
        /// </summary>
        internal void SetNewPort(PWPort pvPort)
        {
            lock (this._lock)
            {
                this.SetNewPort(pvPort.Identifier);

                if (pvPort.StackStatus != null)
                {
                    // Assigned before NCModule is first read below, so the lazy module load looks
                    // up this controller's MAC.
                    this.MacId = pvPort.StackStatus.MCMacId;

                    this._stackIsUp = pvPort.StackStatus.StackIsUp;

                    // A changed version cancels requests and rebuilds the queue inside this port
                    // lock.
                    this.BaseVersion = pvPort.StackStatus.MCVersion.BaseVersion;


                    if (this.NCModule != null &&
                        this.NCModule.MacId != pvPort.StackStatus.NCMacId)
                    {
                        this.RemoveModuleFromList(this.NCModule.MacId);
                        this._NC = null;
                    }

                    if (this.NCModule == null &&
                        this._stackIsUp == true)
                    {
                        PWModuleInterface ncModule = AddModuleByMacId(pvPort.StackStatus.NCMacId);
                        // AddModuleByMacId returns an existing entry if there is one. Setting the
                        // type to NC is what lets the next NCModule read find and cache it.
                        ncModule.ModuleType = PWModuleType.NC;
                    }
                    else if (this.NCModule != null &&
                        this._stackIsUp == false)
                    {
                        this.RemoveModuleFromList(this.NCModule.MacId);
                        this._NC = null;
                    }

                }
            }
        }

        /// <summary>
        /// Returns false without a wrapper and true if it is already open. Otherwise the result of
        /// Open is returned.
        /// </summary>
        public bool OpenSerialPort()
        {
            if (_SerialInterface != null)
            {
                if (_SerialInterface.IsOpen() == false)
                {
                    // CloseSerialPort detached the data handlers; attach them again (once).
                    _SerialInterface.OnCommandDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                    // Removing before adding leaves exactly one subscription each, even when
                    // SetNewPort has just attached the same handlers.
                    _SerialInterface.OnRawDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);
                    _SerialInterface.OnCommandDataReceived += new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                    _SerialInterface.OnRawDataReceived += new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);
                    return _SerialInterface.Open();
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Detaches the data handlers before closing, so nothing read during the close reaches the
        /// receive buffer. The wrapper is kept, so OpenSerialPort can reopen it.
        /// </summary>
        public void CloseSerialPort()
        {
            if (_SerialInterface != null)
            {
                lock (this._lock)
                {
                    _SerialInterface.OnCommandDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                    _SerialInterface.OnRawDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);
                    if (_SerialInterface.IsOpen() == true)
                    {
                        _SerialInterface.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Under _lock, drops the current wrapper through ReleaseCurrentPort, obtains a new one
        /// from the factory for the identifier, attaches both handlers and opens it. If opening
        /// fails an IOException is thrown and the new, closed wrapper stays assigned.
        /// </summary>
        private void SetNewPort(String PortIdentifier)
        {
            lock (this._lock)
            {

                this.ReleaseCurrentPort();
                this._SerialInterface = PWSerialPortFactory.GetSerialInterface(PortIdentifier, this);
                this._SerialInterface.OnCommandDataReceived += new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                this._SerialInterface.OnRawDataReceived += new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);

                if (!OpenSerialPort())
                {
                    throw new System.IO.IOException("Cant open port!");
                }
            }
        }

        public void SystemResetSerialPort()
        {
            if (this._SerialInterface != null)
            {
                // Reopens on the same identifier by building a fresh wrapper through SetNewPort;
                // it does nothing when there is no wrapper.
                SystemResetSerialPort(this._SerialInterface.PortIdentifier);
            }

        }
        public void SystemResetSerialPort(String pvNewPortIdentifier)
        {
            this.SetNewPort(pvNewPortIdentifier);
        }

        /// <summary>
        /// Feeds command bytes into the receive buffer. Bytes are dropped while the buffer is null,
        /// which is before Initialise and after Dispose.
        /// </summary>
        void _Serialnterface_OnCommandDataReceived(object sender, RawDataReceivedEventArgs e)
        {
            //Add data to currently used
            if (this._ReceiveBuffer != null)
            {

                this._ReceiveBuffer.AddDataToBuffer(e.Data);
            }
        }


        private void _Serialnterface_OnRawDataReceived(object sender, RawDataReceivedEventArgs e)
        {
            if (this.OnRawDataReceived != null)
            {
                // The internal event is re-raised with this network as sender in place of the
                // wrapper.
                this.OnRawDataReceived(this, e);
            }
        }


        /// <summary>
        /// Dispatches a decoded command by its command interface. The five handled interfaces fill
        /// the protocol, cast the received command and parse it; a parse failure logs a warning and
        /// drops the packet. Handled interfaces never reach OnCommandReceived, even when the cast
        /// yields null. Every early return also skips the closing trace line.
        /// </summary>
        private void _ReceiveBuffer_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            //Get a new protocol to prevent overwriting the one at receivebuffer
            IReceivedProtocol protocol = e.ReceivedProtocol;

            Trace.WriteLine("-> (Start) " + e.ReceivedProtocol.ToString());

            Boolean handled = false;

            //Handle Incoming command that cause responses here

            if (protocol.CommandInterface == typeof(IJoinPermissionRequest))
            {
                handled = true;
                // Asks the protocol to fill its commands for this interface with null as the
                // second argument; ReceivedCommand is read right after.
                protocol.FillSentAndReceived(protocol.CommandInterface, null);

                IJoinPermissionRequest command =
                    protocol.ReceivedCommand as IJoinPermissionRequest;

                if (command != null)
                {
                    try
                    {
                        command.ParseData();
                    }
                    catch (Exception)
                    {
                        LogMessage("Invalid join permission packet received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }


                    // Join flow: a known MAC is allowed at once when auto-allow is on; otherwise
                    // RequestJoinPermission may set the decision. A reply carrying the decision is
                    // always queued, whether allowed or refused.
                    ulong macId = command.MacId;
                    PWRequestJoinPermissionEventArgs joinPermissionEvent =
                        new PWRequestJoinPermissionEventArgs(this, macId);

                    String HexNodemac =
                        Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(macId);

                    // Example: auto-allow on and the MAC already listed sets AllowNodeToJoin to
                    // true, so the handler below is not raised.
                    if (this.AutoAllowKnownModulesToJoin && this.GetModuleByMacId(macId) != null)
                    {
                        joinPermissionEvent.AllowNodeToJoin = true;
                    }

                    try
                    {
                        if (!joinPermissionEvent.AllowNodeToJoin && this.RequestJoinPermission != null)
                        {
                            // A throwing handler is logged, and the reply still goes out with
                            // whatever decision was set before the exception.
                            this.RequestJoinPermission(this, joinPermissionEvent);
                        }
                    }
                    catch (Exception exc)
                    {
                        LogMessage("RequestJoinPermission: " + exc.Message, PWMessageType.HostException);
                    }

                    // A module instance is created only to address the reply. It is not added to
                    // the list here; that happens below only if the join is allowed.
                    PWModuleInterface dummyModule =
                         PWModuleInterface.CreateModuleInstance(this, macId);

                    ISendableCommand cmd = PWCommandFactory.Instance.CreateSendableCommand<IJoinPermisionReply>(dummyModule);
                    cmd.RequestProtocol.SetDefaultParameters(null, null, PWRequestPriority.Default);
                    cmd.SetExtraParameters(joinPermissionEvent.AllowNodeToJoin, macId);
                    // Sent through the real-time path rather than Enqueue, so this reply is not
                    // recorded in the weak-reference request table.
                    cmd.RequestProtocol.EnqueueRealTime(this);


                    LogMessage("AllowedJoinPermission (" +
                                joinPermissionEvent.AllowNodeToJoin.ToString() +
                                "): " +
                                HexNodemac,
                                PWMessageType.IOMessage);

                    if (joinPermissionEvent.AllowNodeToJoin)
                    {
                        PWModuleInterface module2;

                        module2 = this.GetModuleByMacId(macId);

                        if (module2 == null)
                        {
                            // The joining module is added after its reply has been queued, and
                            // only when it was not already known.
                            this.AddModuleByMacId(macId);
                        }
                        else
                        {
                            if (module2.ModuleType != PWModuleType.ThirdParty)
                            {
                                // A known module that rejoins has EswActivated cleared, except
                                // third-party modules, which are left as they are.
                                module2.EswActivated = false;
                            }
                        }

                    }

                }

            }
            else if (protocol.CommandInterface == typeof(IAnnounceAwakeRequest))
            {
                handled = true;
                protocol.FillSentAndReceived(protocol.CommandInterface, null);

                IAnnounceAwakeRequest command =
                    protocol.ReceivedCommand as IAnnounceAwakeRequest;

                PWSleepyEndDeviceInterface module;

                if (command != null)
                {
                    try
                    {
                        command.ParseData();
                    }
                    catch (Exception)
                    {
                        LogMessage("Invalid announce awake received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // Check if module exists, else add
                    PWModuleInterface genModule = this.GetModuleByMacId(command.MacId);
                    if (genModule == null)
                    {
                        genModule = this.AddModuleByMacId(command.MacId);
                        genModule.ModuleType = PWModuleType.SEDUnknown;
                        module = genModule.Specialized as PWSleepyEndDeviceInterface;
                    }
                    else
                    {
                        // Example: a known module of type Unknown is retyped SEDUnknown first, so
                        // it passes the SED check below if the retype yields a sleepy end device.
                        if (genModule.Specialized == null || genModule.ModuleType == PWModuleType.Unknown)
                        {
                            genModule.ModuleType = PWModuleType.SEDUnknown;
                        }

                        if (!(genModule.Specialized is PWSleepyEndDeviceInterface))
                        {
                            LogMessage("AnnounceAwake received for non SED module. Command dropped", PWMessageType.IOWarning);
                            return;
                        }


                        // Specialized is read only after any type change above, so it reflects the
                        // SED type.
                        module = genModule.Specialized as PWSleepyEndDeviceInterface;

                    }



                    try
                    {
                        if (this.AnnounceAwake != null)
                        {
                            // The SED module is passed as sender; Initialise's own handler
                            // forwards the event to that module's RaiseAnnounceAwake.
                            this.AnnounceAwake(
                                module,
                                new PWAnnounceAwakeEventArgs(module, command.Reason));
                        }
                    }
                    catch (Exception exc)
                    {
                        LogMessage("AnnounceAwake: " + exc.Message, PWMessageType.HostException);
                        return;
                    }
                }
            }
            else if (protocol.CommandInterface == typeof(IBroadcastGroupSwitchReply))
            {
                handled = true;
                protocol.FillSentAndReceived(protocol.CommandInterface, null);

                IBroadcastGroupSwitchReply command =
                    protocol.ReceivedCommand as IBroadcastGroupSwitchReply;

                if (command != null)
                {
                    try
                    {
                        command.ParseData();
                    }
                    catch (Exception)
                    {
                        LogMessage("Invalid broadcast packet received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    try
                    {
                        // The event is raised before the group module is looked up, so a throwing
                        // handler returns early and the group is not added.
                        if (this.BroadcastGroupRelayPosition != null)
                        {
                            this.BroadcastGroupRelayPosition(
                                this,
                                new PWBroadcastGroupSwitchEventArgs(command.GroupMacId, command.Values));
                        }
                    }
                    catch (Exception exc)
                    {
                        LogMessage("BroadcastGroupRelayPosition: " + exc.Message, PWMessageType.HostException);
                        return;
                    }

                    PWModuleInterface groupModule = this.GetModuleByMacId(command.GroupMacId);
                    // Only an unknown group MAC that IsThirdParty accepts is added; other unknown
                    // group MACs stay out of the list.
                    if (groupModule == null && PWModuleInterface.IsThirdParty(command.GroupMacId))
                    {
                        this.AddModuleByMacId(command.GroupMacId);
                    }

                }
            }
            else if (protocol.CommandInterface == typeof(IModuleJoinedRequest))
            {
                handled = true;
                protocol.FillSentAndReceived(protocol.CommandInterface, null);


                IModuleJoinedRequest command =
                    protocol.ReceivedCommand as IModuleJoinedRequest;

                if (command != null)
                {
                    try
                    {
                        command.ParseData();
                    }
                    catch (Exception)
                    {
                        LogMessage("Invalid module joined received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // Returns the existing module for a known MAC, so ModuleJoinedNetwork is
                    // raised for new and already-known modules alike.
                    PWModuleInterface module = this.AddModuleByMacId(command.MacId);

                    try
                    {
                        if (this.ModuleJoinedNetwork != null)
                        {
                            this.ModuleJoinedNetwork(this,
                                                     new PWModuleJoinedNetworkEventArgs(module));

                        }
                    }
                    catch (Exception exc)
                    {
                        LogMessage("ModuleJoinedNetwork: " + exc.Message, PWMessageType.HostException);
                        return;
                    }

                }
            }
            else if (protocol.CommandInterface == typeof(ISenseReportRequest))
            {
                handled = true;
                protocol.FillSentAndReceived(protocol.CommandInterface, null);

                ISenseReportRequest command =
                    protocol.ReceivedCommand as ISenseReportRequest;


                if (command != null)
                {
                    try
                    {
                        command.ParseData();
                    }
                    catch (Exception)
                    {
                        LogMessage("Invalid sense report received. Dropping packet", PWMessageType.IOWarning);
                        return;
                    }

                    // Any module reporting a sense result is retyped SEDSense, including existing
                    // modules of another type.
                    PWModuleInterface genModule = this.AddModuleByMacId(command.MacId);
                    genModule.ModuleType = PWModuleType.SEDSense;
                    // The as-cast yields null if the specialization is not a sense interface; the
                    // event is still raised with that value.
                    PWSenseInterface module = genModule.Specialized as PWSenseInterface;


                    try
                    {
                        if (this.SenseReport != null)
                        {
                            this.SenseReport(module,
                                                     new PWSenseReportEventArgs(module, command.Result));

                        }
                    }
                    catch (Exception exc)
                    {
                        LogMessage("SenseReport: " + exc.Message, PWMessageType.HostException);
                        return;
                    }

                }
            }
            //Other Incoming commands

            if (!handled)
            {
                if (this.OnCommandReceived != null)
                {
                    // Forwards the original sender and a new argument object holding the same
                    // protocol, command, data and CRC.
                    this.OnCommandReceived(
                        sender,
                        new CommandReceivedEventArgs(
                            protocol,
                            e.Command,
                            e.Data,
                            e.Crc));
                }
                else
                {
                    // Without listeners the command is dropped, and it is logged only when the
                    // global debug-detail setting is on.
                    if (GlobalSettings.WriteCommandDetailsToDebug)
                    {
                        LogMessage("No Commands listening for command: " + protocol.CommandInterface.ToString(), PWMessageType.DebugCommandDetailIn);
                    }
                }
            }

            Trace.WriteLine("-> (End) " + e.ReceivedProtocol.ToString());
        }

        /// <summary>
        /// On success, expects Tag to be a module whose specialization is a sleepy end device, and
        /// sends it a self-removal request at Immediately priority. A Tag or specialization of
        /// another type makes the casts throw.
        /// </summary>
        void AfterSEDModuleInfoReceived(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                PWModuleInterface module = (PWModuleInterface)e.Tag;
                ((PWSleepyEndDeviceInterface)module.Specialized).SendSelfRemovalRequest(null, null, PWRequestPriority.Immediately);
            }
        }

        /// <summary>
        /// Acts only on an open port: it closes, detaches, disposes and clears the wrapper. A
        /// closed wrapper is left assigned unchanged.
        /// </summary>
        internal void ReleaseCurrentPort()
        {
            lock (this._lock)
            {
                if (this.IsPortOpen)
                {
                    this._SerialInterface.Close();

                    this._SerialInterface.OnCommandDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                    this._SerialInterface.OnRawDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);

                    this._SerialInterface.Dispose();
                    this._SerialInterface = null;
                }
            }
        }

        public String PortName
        {
            get
            {
                // Null when no wrapper exists, so names built from it, such as the queue thread
                // name, then lack a port.
                if (this._SerialInterface != null)
                {
                    return this._SerialInterface.PortIdentifier;
                }
                else
                {
                    return null;
                }
            }
        }

        #region InitialisationQuery

        /// <summary>
        /// Sends a request for stack status/version. This command is required before any other command is sent
        /// </summary>
        /// <param name="tag">Any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Priority cannot be immediately for this command</exception>
        public ulong SendStackStatusRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            // Requires an open port but not a known controller, since this request is what learns
            // the controller.
            this.ThrowCommandCheck(true, false);


            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IStackStatusRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // The internal handler is combined in front of the caller's, so delegate invocation
            // order updates the stack state and version before the caller's handler sees the
            // result.
            command.RequestProtocol.HandlerDelegate = new PWCommandResultHandler(AfterSendStackStatusRequest) + command.RequestProtocol.HandlerDelegate;
            command.RequestProtocol.Enqueue(this);

            return command.CommandHandle;
        }

        /// <summary>
        /// On success, adopts the reported stack flag, versions and MAC, then reconciles the
        /// controller entry in the same way as SetNewPort.
        /// </summary>
        private void AfterSendStackStatusRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                PWStackStatusResult status = e.CommandResult as PWStackStatusResult;
                if (status != null)
                {
                    this._stackIsUp = status.StackIsUp;
                    // A different version cancels this network's requests and rebuilds the queue
                    // from within this result callback.
                    this.BaseVersion = status.MCVersion.BaseVersion;
                    this.CommandGroupVersion = status.MCVersion.CommandVersion;

                    // Set before NCModule is read below, so a first-time lazy load uses the
                    // reported controller MAC.
                    this.MacId = status.MCMacId;

                    if (this.NCModule != null &&
                        this.NCModule.MacId != status.NCMacId)
                    {
                        this.RemoveModuleFromList(this.NCModule.MacId);
                        this._NC = null;
                    }


                    if (this.NCModule == null &&
                        this._stackIsUp == true)
                    {
                        // The NC MAC is taken from the result, and typing the module NC makes the
                        // next NCModule read cache it.
                        PWModuleInterface module = this.AddModuleByMacId(((PWStackStatusResult)e.CommandResult).NCMacId);
                        module.ModuleType = PWModuleType.NC;
                    }
                    else if (this.NCModule != null &&
                        this._stackIsUp == false)
                    {
                        this.RemoveModuleFromList(this.NCModule.MacId);
                        this._NC = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a network coordinator ownership request. This command is required before any other command is sent
        /// </summary>
        /// <param name="tag">any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <param name="Key">PW key. public or existing</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Priority cannot be immediately for this command / Public networkinfo not supplied</exception>
        public ulong SendNCOwnershipRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority,
            PWPublicNetworkInfo publicNetworkInfo,
            PWOwnershipKey key)
        {
            // Needs an open port only. The public network info is checked separately below and
            // throws ArgumentNullException when missing.
            this.ThrowCommandCheck(true, false);

            if (publicNetworkInfo == null)
            {
                LogMessage("PublicNetworkInfo is null", PWMessageType.IOException);
                throw new ArgumentNullException("publicNetworkInfo", "PublicNetworkInfo is null");
            }
            // Combining with a null caller handler yields just the internal one, so the state
            // update always runs, ahead of the caller's.
            resultHandler = new PWCommandResultHandler(AfterNcOwnershipRequest) + resultHandler;

            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<INCOwnershipRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.SetExtraParameters(publicNetworkInfo, key);
            command.RequestProtocol.Enqueue(this);
            return command.CommandHandle;
        }

        /// <summary>
        /// The stack counts as up only when the existing key was used and ownership was allowed;
        /// for example, allowed with the public key leaves it down. An allowed result clears
        /// EswActivated on this network and on any known controller.
        /// </summary>
        private void AfterNcOwnershipRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success &&
               e.CommandResult != null)
            {
                PWOwnershipResult result = (PWOwnershipResult)e.CommandResult;
                this._stackIsUp = (result.UsedKey == PWOwnershipKey.Existing && result.Allowed == true);

                if (this.NCModule == null &&
                    this._stackIsUp == true)
                {
                    // The controller MAC comes from the public network info carried in the
                    // ownership result.
                    PWModuleInterface ncModule = this.AddModuleByMacId(result.PublicNetworkInfo.NCMacId);
                    ncModule.ModuleType = PWModuleType.NC;
                }

                if (result.Allowed == true)
                {
                    this.EswActivated = false;


                    if (this.NCModule != null)
                    {
                        this.NCModule.EswActivated = false;
                    }



                }
            }
        }

        /// <summary>
        /// Sends a request for public network info. This command is required before any other command is sent
        /// </summary>
        /// <param name="tag">any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Priority cannot be immediately for this command</exception>
        public ulong SendPublicNetworkInfoRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            this.ThrowCommandCheck(true, false);
            // The internal handler is placed first, so its reaction to the command state runs
            // before the caller's handler.
            resultHandler = new PWCommandResultHandler(AfterPublicNetworkInfoRequest) + resultHandler;


            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IPublicNetworkInfoRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.RequestProtocol.Enqueue(this);
            return command.CommandHandle;
        }

        /// <summary>
        /// Acts only on the WaitingResponse state, marking the stack down and dropping the
        /// controller. Success and failure states reaching this handler change nothing.
        /// </summary>
        protected void AfterPublicNetworkInfoRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.WaitingResponse)
            {
                this._stackIsUp = false;
                if (this.NCModule != null)
                {
                    this.RemoveModuleFromList(this.NCModule.MacId);
                    this._NC = null;
                }
            }
        }

        internal void RemoveNCModule()
        {
            // RemoveModuleFromList does not touch _NC, so the cache is cleared here as well.
            if (this.NCModule != null)
            {
                this.RemoveModuleFromList(this.NCModule.MacId);
                this._NC = null;
            }
        }

        public ulong SystemLocateMCRequest(
            object tag,
            PWCommandResultHandler resultHandler)
        {
            // Passes a null port, leaving the choice of ports to SystemLocateFreeMCsRequest.
            return this.SystemLocateMCRequest(tag, resultHandler, null);
        }

        /// <summary>
        /// Attempts to locate a Valnelix controller. Filters for the presence of a PowerUSB driver on the port
        /// This command does not require PWPortInitialisationCommands
        /// </summary>
        /// <param name="tag">any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Communication port is open while this command is send. Call SystemLocateMCRequest(...) first when invalid port is set</exception>
        public ulong SystemLocateMCRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            String port)
        {
            // Neither check is requested, so this call never throws.
            this.ThrowCommandCheck(false, false);

            // An open port is released first, through ReleaseCurrentPort.
            if (this.IsPortOpen == true)
            {
                this.ReleaseCurrentPort();
            }

            // Packs the caller's handler and tag into one dictionary; AfterSystemLocateMCRequest
            // unpacks them under these two keys.
            Dictionary<String, Object> SystemLocateRequestTag = new Dictionary<string, object>();
            SystemLocateRequestTag["resultHandler"] = resultHandler;
            SystemLocateRequestTag["originalTag"] = tag;

            return PWNetworks.Instance.SystemLocateFreeMCsRequest(SystemLocateRequestTag, this.AfterSystemLocateMCRequest, port);
        }

        #endregion InitialisationQuery

        #region GlobalFunctions
        /// <summary>
        /// Attempts to switch a broadcast group. The Given Port Mask defines what relay switches open or close
        /// This command does not require PWPortInitialisationCommands
        /// </summary>
        /// <param name="tag">any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <param name="groupMac">6-bit Mac Prefix defining what groupmodules should be switched</param>
        /// <param name="relayOpen">Indicated if the relay bits should be watched for open or closed.</param>
        /// <param name="ports">Sets the PortMask that should be switched</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        public ulong SendSetBroadcastGroupRelayPositionRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority,
            ulong groupMac,
            Boolean relayOpen,
            PWPortMask ports)
        {
            // No ThrowCommandCheck is made here, so nothing in this method checks that the port is
            // open.
            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IBroadcastGroupSwitchRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.SetExtraParameters(groupMac, relayOpen, ports);

            command.RequestProtocol.Enqueue(this);
            return command.CommandHandle;
        }

        /// <summary>
        /// Unpacks the caller's handler and tag. On success, every located port whose stack status
        /// reports this network's controller MAC is passed to AddPWNetworkInterface with the
        /// current sending mode. The caller's handler is then invoked with this network as sender
        /// and handle 0.
        /// </summary>
        private void AfterSystemLocateMCRequest(
            object Sender,
            ulong CommandHandle,
            PWCommandResultEventArgs e)
        {
            String errorMessage = "";

            //Note that for a SystemLocateFreeMCsRequest the same callback method is used, but the tag is different
            Dictionary<String, Object> SystemLocateRequestTag = (Dictionary<String, Object>)e.Tag;
            PWCommandResultHandler resultHandler = SystemLocateRequestTag["resultHandler"] as PWCommandResultHandler;
            object orgTag = SystemLocateRequestTag["originalTag"];

            if (e.CommandState == PWCommandState.Success)
            {
                if (e.CommandResult is PWLocateMCResult)
                {
                    IList<PWPort> Ports = ((PWLocateMCResult)e.CommandResult).Ports;

                    // Example: ports reporting this MAC and another MAC lead to a single
                    // AddPWNetworkInterface call, for the matching port only.
                    foreach (PWPort port in Ports)
                    {
                        if (port.StackStatus != null &&
                            port.StackStatus.MCMacId == this.MacId)
                        {
                            PWNetworks.Instance.AddPWNetworkInterface(port, this.SendingMode);
                        }
                    }

                }

                // Checked on this instance after the adds; a still-closed port is reported through
                // the error message, while the command state itself is passed on unchanged.
                if (this.IsPortOpen == false)
                {
                    errorMessage = "Error locating port";
                }
            }
            if (resultHandler != null)
            {
                try
                {
                    // Handle 0 is passed instead of the locate command's handle, together with the
                    // caller's original tag.
                    resultHandler(
                        this,
                        0,
                        new PWCommandResultEventArgs(
                            orgTag,
                            e.PartIndex,
                            e.PartCount,
                            e.Retries,
                            e.CommandState,
                            e.CommandResult,
                            errorMessage));
                }
                catch (Exception exc)
                {
                    // Handler exceptions are swallowed and logged only when NetworkInterface is
                    // set.
                    if (this.NetworkInterface != null)
                    {
                        this.NetworkInterface.LogMessage("Delagate error: " + exc.Message, PWMessageType.HostException);
                    }
                }
            }
            SystemLocateRequestTag = null;

        }


        #endregion

        public PWModuleInterface GetModuleByMacId(ulong macToFind)
        {
            // This network's own MAC returns the instance itself. Example: while MacId is still 0,
            // asking for 0 returns the network, not a list entry.
            if (macToFind == this.MacId)
            {
                return this;
            }

            // Reading Modules here may trigger the first load from storage.
            lock (this._LoadlockObject)
            if (this.Modules.ContainsKey(macToFind))
            {
                return this.Modules[macToFind];
            }

            return null;
        }

        #region esw
        /// <summary>
        /// Sends a prepare image command. Possible states are Queued, Sending, Done (success or canceled)
        /// </summary>
        /// <param name="tag">Any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <param name="imageStream">stream containing the uncompressed firmware image of the module.</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Priority cannot be immediately for this command</exception>
        /// <exception cref="System.UnauthorizedAccessException">ImageStream cannot be read from</exception>
        public ulong SendEswImagePrepareRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority,
            System.IO.Stream imageStream)
        {
            // Needs an open port. A null stream throws ArgumentNullException and an unreadable
            // stream throws UnauthorizedAccessException, each logged first.
            this.ThrowCommandCheck(true, false);

            if (imageStream == null)
            {
                LogMessage("ImageStream is null", PWMessageType.IOException);
                throw new ArgumentNullException("imageStream", "ImageStream == null");
            }

            if (!imageStream.CanRead)
            {
                LogMessage("Can't read ImageStream", PWMessageType.IOException);
                throw new UnauthorizedAccessException("Can't Read ImageStream");
            }


            // The residing image timestamp is cleared before the prepare request is queued.
            this.ResidingImageTimestamp = null;
            ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IESWPrepareRequest>(this);
            command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            command.SetExtraParameters(imageStream);

            command.RequestProtocol.Enqueue(this);
            return command.CommandHandle;

        }

        public ulong SendEswImagePrepareRequest(object tag, PWCommandResultHandler resultHandler, System.IO.Stream imageStream)
        {
            // Same request at Default priority.
            return SendEswImagePrepareRequest(tag, resultHandler, PWRequestPriority.Default, imageStream);
        }
        #endregion

        /// <summary>
        /// Sends a request for changing the communication version. This command is required before any other command is sent
        /// </summary>
        /// <param name="tag">any object that will be available again in the resulthandler</param>
        /// <param name="resultHandler">Method of the resulthandler that will be called. Can be null</param>
        /// <param name="priority">Indicates if this command has priority over queued or pending commands</param>
        /// <param name="TargetCommunicationVersion">Communication version (type.version) to switch to</param>
        /// <returns>The commandhandle is returned and in the resulthandler you can check the resulthandle to see what command was responsed</returns>
        /// <exception cref="System.IO.IOExceptionException">Cannot send command twice or too many requests queued</exception>
        /// <exception cref="System.ArgumentException">Priority cannot be immediately for this command</exception>
        public ulong SendSetCommunicationVersionRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority,
            PWSimpleVersion targetCommunicationVersion)
        {
            // Major 1 sends a handles-off request and major 2 a handles-on request; any other
            // major throws ArgumentException before anything is queued.
            this.ThrowCommandCheck(true, false);

            ISendableCommand result;

            if (targetCommunicationVersion.Major == 1)
            {
                result = PWCommandFactory.Instance.CreateSendableCommand<ISetHandlesOffRequest>(this);
                // Appended after the caller's handler, unlike the stack-status request where the
                // internal handler runs first; with a null caller handler only the internal one
                // remains.
                resultHandler += AfterSendSetHandlesRequest;
            }
            else if (targetCommunicationVersion.Major == 2)
            {
                result = PWCommandFactory.Instance.CreateSendableCommand<ISetHandlesOnRequest>(this);
                resultHandler += AfterSendSetHandlesRequest;
            }
            else
            {
                throw new System.ArgumentException("unknown communicationversion");
            }

            result.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            result.RequestProtocol.Enqueue(this);
            return result.CommandHandle;
        }

        /// <summary>
        /// On Success, Error or Timeout alike, queues an Immediately-priority stack status request
        /// through the real-time path, so the version reported afterwards is applied whether or not
        /// the switch reply arrived.
        /// </summary>
        private void AfterSendSetHandlesRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success ||
                e.CommandState == PWCommandState.Error ||
                e.CommandState == PWCommandState.Timeout)
            {
                ISendableCommand command = PWCommandFactory.Instance.CreateSendableCommand<IStackStatusRequest>(this);
                // The sender of the switch result becomes the tag of the follow-up request.
                command.RequestProtocol.SetDefaultParameters(Sender, AfterSwitchHandlesStackStatus, PWRequestPriority.Immediately);

                command.RequestProtocol.EnqueueRealTime(this);
            }
        }

        private void SetProtocolVersion(PWSimpleVersion pvNewVersion)
        {
            // The normal path stores the new version as the base version.
            this.SetProtocolVersion(pvNewVersion, true);
        }

		private void SetProtocolVersion ( PWSimpleVersion pvNewVersion, Boolean pvSetBaseVersion )
		{
			// Runs PWRequestQueueManager.CancelAll for this network before any early return, so
			// pending requests are cancelled even when nothing is rebuilt.
			PWRequestQueueManager.CancelAll(this);

			// Before Initialise creates the receive buffer nothing is built, and the version is
			// not stored either.
			if ( this._ReceiveBuffer == null )
				return;
			if ( this._RequestQueue != null )
			{
				// The old queue is stopped and dropped before its replacement is created.
				this._RequestQueue.Stop();
				this._RequestQueue = null;
			}

			if ( pvNewVersion.Major == 2 )
			{
				// Only the 2.x queue takes the sending mode; the 1.x queue is built without one.
				this._RequestQueue = new PWRequestQueueV2_0(this, this.SendingMode);
			}
			if ( pvNewVersion.Major == 1 )
			{
				this._RequestQueue = new PWRequestQueueV1_0(this);
			}

			// The receive side is swapped to the implementation for the same version as the queue.
			this._ReceiveBuffer.ReceiveBufferImlementation = PWReceiveBufferFactory.CreateReceiveBuffer( this, pvNewVersion );
				
			this._RequestQueue.Start("Request Queue" + this.PortName);

			// SetSendingMode passes false so that rebuilding the queue with a new sending mode
			// leaves the stored base version as it is (null while unknown).
			if ( pvSetBaseVersion )
			{
				this._baseVersion = pvNewVersion;
			}
		}

        /// <summary>
        /// Parallel mode is refused for 1.x. The queue is rebuilt for the base version, without
        /// changing the stored base version.
        /// </summary>
        public void SetSendingMode(PWSendingMode pvSendingMode)
        {
            // BaseVersion reads 1.0 while unknown, so parallel mode is refused until a 2.x version
            // has been applied.
            if (BaseVersion.Major < 2 && pvSendingMode == PWSendingMode.Parallel)
            {
                LogMessage("Parallel sending for base version < 2 not allowed", PWMessageType.IOMessage);
                return;
            }

            this.SendingMode = pvSendingMode;


            // Rebuilds with the current version; while unknown that is 1.0, so a 1.x queue is
            // built and _baseVersion stays null.
            this.SetProtocolVersion(this.BaseVersion, false);
        }


        /// <summary>
        /// Success applies the reported base and command versions. Timeout or Error sets Retry
        /// while Retries is below 5, so attempts numbered 0 to 4 ask for a retry; at 5 Retry is
        /// cleared and a fatal message logged.
        /// </summary>
        private void AfterSwitchHandlesStackStatus(object Sender, ulong CommandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success)
            {
                this.BaseVersion = ((PWStackStatusResult)e.CommandResult).MCVersion.BaseVersion;
                this.CommandGroupVersion = ((PWStackStatusResult)e.CommandResult).MCVersion.CommandVersion;
            }
            else if (e.CommandState == PWCommandState.Timeout ||
                     e.CommandState == PWCommandState.Error)
            {
                if (e.Retries < 5)
                {
                    e.Retry = true;
                }
                else
                {
                    e.Retry = false;
                    LogMessage("Could not request stack status after switching handles. Restart API", PWMessageType.IOFatalException);
                }

            }
        }

        internal void LogMessage(String Message, PWMessageType Type)
        {
            // All messages go through the shared network registry with this network as their
            // source.
            PWNetworks.Instance.AddLogMessage(this, Message, Type);
        }




        /// <summary>
        /// Shared by all network instances and keyed by command handle. Weak references let
        /// finished commands be collected even if their entry remains.
        /// </summary>
        private static Dictionary<ulong, WeakReference> _commandsOnline = new Dictionary<ulong, WeakReference>();
        private static object _commandOnlineLock = new object();

        /// <summary>
        /// Removes the tracking entry on any terminal state unless a retry was requested. Queued,
        /// Sending and WaitingResponse keep it.
        /// </summary>
        private void OnCommandstateChanged(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            switch (e.CommandState)
            {
                case PWCommandState.ErrorQueuing:
                case PWCommandState.Success:
                case PWCommandState.Timeout:
                case PWCommandState.Error:
                case PWCommandState.Canceled:

                    if (!e.Retry)
                    {
                        lock (_commandOnlineLock)
                        {
                            _commandsOnline.Remove(commandHandle);
                        }
                    }

                    break;
                case PWCommandState.Queued:
                case PWCommandState.Sending:
                case PWCommandState.WaitingResponse:
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Returns fresh result arguments for a tracked handle, or null when the handle is unknown
        /// or its command has been collected.
        /// </summary>
        internal static PWCommandResultEventArgs GetRequestStatus(ulong pvCommandHandle)
        {
            lock (_commandOnlineLock)
            {
                if (_commandsOnline.ContainsKey(pvCommandHandle))
                {
                    ISendableCommand command = _commandsOnline[pvCommandHandle].Target as ISendableCommand;
                    if (command == null)
                    {
                        return null;
                    }
                    return command.GetNewResultEventArgs();
                }
                return null;
            }
        }

        internal Boolean EnqueueRequest(ISendableCommand pvCommand)
        {
            if (this._RequestQueue != null)
            {
                // Tracking starts only after the queue accepts the command; a refused command is
                // never added to the table.
                Boolean queued = this._RequestQueue.Enqueue(pvCommand);
                if (queued)
                {
                    lock (_commandOnlineLock)
                    {
                        _commandsOnline[pvCommand.CommandHandle] = new WeakReference(pvCommand, false);
                    }
                    // The state handler is appended so a terminal state removes the entry from the
                    // table.
                    pvCommand.RequestProtocol.HandlerDelegate += OnCommandstateChanged;

                }
                return queued;
            }
            else
            {
                return false;
            }
        }
        internal Boolean EnqueueRequestRealTime(ISendableCommand pvCommand)
        {
            // This path skips the tracking table, so GetRequestStatus cannot find commands sent
            // this way.
            return this._RequestQueue.EnqueueRealTime(pvCommand);
        }


        internal void SendCommandToPort(ISendableCommand pvCommand)
        {
            // When the port is closed the command is not sent and nothing reports that.
            if (this.IsPortOpen)
            {
                this._SerialInterface.SendCommandToPort(pvCommand);
            }
        }

        internal void SendRawDataToPort(Byte[] pvData)
        {

            // Raw bytes are dropped silently when the port is closed.
            if (this.IsPortOpen)
            {
                this._SerialInterface.SendRawDataToPort(pvData);
            }
        }

        internal void SendRawDataToPort(Char[] pvData)
        {
            if (this.IsPortOpen)
            {
                this._SerialInterface.SendRawDataToPort(pvData);
            }
        }



        internal void AddModule(PWModuleInterface pvModule)
        {
            // Null is ignored, and a MAC already present keeps its first entry without a log line.
            if (pvModule == null)
            {
                return;
            }

            lock (this._LoadlockObject)
            if (!this.Modules.ContainsKey(pvModule.MacId))
            {
                this.Modules.Add(pvModule.MacId, pvModule);
                this.LogMessage("Added module to modulelist: " + Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(pvModule.MacId), PWMessageType.IOMessage);
            }
        }

        public PWModuleInterface AddModuleByMacId(ulong pvMacId)
        {
            // This network's own MAC returns the instance itself and is never added to the list.
            PWModuleInterface module = this.GetModuleByMacId(pvMacId);

            if (module == null)
            {
                // Only unknown MACs get a new instance, so repeated calls for one MAC return the
                // same object.
                module = PWModuleInterface.CreateModuleInstance(this, pvMacId);
                this.AddModule(module);
            }
            return module;

        }

        public override ulong SendPingRequest(
            object tag,
            PWCommandResultHandler resultHandler,
            PWRequestPriority priority)
        {
            // Always throws for the controller, whatever arguments are passed.
            throw new NotSupportedException("This command is not supported by the MC");
        }

        internal override void SaveData()
        {
            // Without storage the save logs and throws ArgumentNullException before anything is
            // written.
            if (PWNetworks.Instance.Storage == null)
            {
                String error = "Storage handler is null";
                this.LogMessage(error, PWMessageType.HostDataException);
                throw new System.ArgumentNullException(error);
            }


            // The network record holds its MAC, base version and sending mode; a null base version
            // is saved as 1.0 through the property.
            PWNetworkData data = new PWNetworkData();
            data.MacId = this.MacId;
            data.BaseVersion = this.BaseVersion;
            data.SendingMode = this.SendingMode;
            this.SaveModuleData(data);

            PWNetworks.Instance.Storage.SaveNetwork(data);


            // ModuleList is a snapshot that includes this network, which is skipped, so each other
            // module saves itself exactly once.
            IList<PWModuleInterface> modules = this.ModuleList;
            foreach (PWModuleInterface module in modules)
            {
                if (module != this)
                {
                    module.SaveData();
                }
            }
        }

        public void RemoveModuleFromList(ulong pvMac)
        {

            // Unknown MACs are ignored. _NC is not touched here, so callers removing the
            // controller clear it themselves.
            lock (this._LoadlockObject)
            if (this.Modules.ContainsKey(pvMac))
            {
                this.Modules.Remove(pvMac);
                this.LogMessage("Removed module from modulelist: " + Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(pvMac), PWMessageType.IOMessage);
            }

        }

        public Boolean IsPortOpen
        {
            get
            {
                if (this._SerialInterface != null)
                {
                    // Asks the current wrapper; no wrapper counts as closed.
                    return this._SerialInterface.IsOpen();
                }
                return false;
            }
        }

        /// <summary>
        /// Each requested check logs and throws IOException: the first when the port is closed, the
        /// second when no controller module is known.
        /// </summary>
        internal void ThrowCommandCheck(Boolean pvCheckCommunication, Boolean pvCheckNCknown)
        {
            if (pvCheckCommunication)
            {
                if (!this.IsPortOpen)
                {
                    LogMessage("Port is closed, use locate MC first", PWMessageType.IOException);
                    throw new System.IO.IOException("Port is closed, use locate MC first");
                }
            }

            if (pvCheckNCknown)
            {
                if (this.NCModule == null)
                {
                    LogMessage("NC needed, locate NC first", PWMessageType.IOException);
                    throw new System.IO.IOException("NC needed, locate NC first");
                }
            }
        }



        #region Destructors
        /// <summary>
        /// Stops the queue, then the receive buffer, then detaches and disposes the port, and only
        /// then clears all event subscriptions and disposes the modules. The receive buffer's
        /// handlers are cleared before it stops, so no late command reaches this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                //Release managed resources					

                if (this._RequestQueue != null)
                {
                    this._RequestQueue.Stop();
                    this._RequestQueue = null;
                }

                if (this._ReceiveBuffer != null)
                {
                    // Clearing handlers before Stop keeps a command decoded during shutdown from
                    // calling back into this network.
                    this._ReceiveBuffer.ClearEventHandler();
                    this._ReceiveBuffer.Stop();
                    this._ReceiveBuffer = null;
                }

                lock (this._lock)
                {
                    if (this._SerialInterface != null)
                    {
                        this._SerialInterface.OnCommandDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnCommandDataReceived);
                        this._SerialInterface.OnRawDataReceived -= new EventHandler<RawDataReceivedEventArgs>(_Serialnterface_OnRawDataReceived);
                        this._SerialInterface.Close();
                        this._SerialInterface.Dispose();
                        this._SerialInterface = null;
                    }
                }

                if (this.AnnounceAwake != null)
                {
                    // Each subscriber is removed one by one, then the field is set to null, which
                    // only the declaring class may do.
                    foreach (Delegate del in AnnounceAwake.GetInvocationList())
                    {
                        var handler = del as EventHandler<PWAnnounceAwakeEventArgs>;
                        if (handler != null)
                        {
                            this.AnnounceAwake -= handler;
                        }
                    }

                    this.AnnounceAwake = null;
                }

                if (this.BroadcastGroupRelayPosition != null)
                {
                    foreach (Delegate del in BroadcastGroupRelayPosition.GetInvocationList())
                    {
                        var handler = del as EventHandler<PWBroadcastGroupSwitchEventArgs>;
                        if (handler != null)
                        {
                            this.BroadcastGroupRelayPosition -= handler;
                        }
                    }

                    this.BroadcastGroupRelayPosition = null;
                }

                if (this.SenseReport != null)
                {
                    foreach (Delegate del in SenseReport.GetInvocationList())
                    {
                        var handler = del as EventHandler<PWSenseReportEventArgs>;
                        if (handler != null)
                        {
                            this.SenseReport -= handler;
                        }
                    }

                    this.SenseReport = null;
                }

                if (this.OnCommandReceived != null)
                {
                    foreach (Delegate del in OnCommandReceived.GetInvocationList())
                    {
                        var handler = del as EventHandler<CommandReceivedEventArgs>;
                        if (handler != null)
                        {
                            this.OnCommandReceived -= handler;
                        }
                    }

                    this.OnCommandReceived = null;
                }

                if (this.OnRawDataReceived != null)
                {
                    foreach (Delegate del in OnRawDataReceived.GetInvocationList())
                    {
                        var handler = del as EventHandler<RawDataReceivedEventArgs>;
                        if (handler != null)
                        {
                            this.OnRawDataReceived -= handler;
                        }
                    }

                    this.OnRawDataReceived = null;
                }

                if (this.RequestJoinPermission != null)
                {
                    foreach (Delegate del in RequestJoinPermission.GetInvocationList())
                    {
                        var handler = del as EventHandler<PWRequestJoinPermissionEventArgs>;
                        if (handler != null)
                        {
                            this.RequestJoinPermission -= handler;
                        }
                    }


                    this.RequestJoinPermission = null;
                }



                // Uses the field rather than Modules, so disposal never starts a load from
                // storage.
                if (_modules != null)
                {
                    foreach (PWModuleInterface module in _modules.Values)
                    {
                        if (module != this)
                        {
                            module.Dispose();
                        }
                    }
                }

                // Cleared last so no later NCModule read returns a disposed module from the cache.
                this._NC = null;



            }
        }
        #endregion
        protected override void AfterEswImageActivateRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            // The base handling runs first. On success the stack is then marked down and the
            // controller entry dropped.
            base.AfterEswImageActivateRequest(sender, commandHandle, e);

            if (e.CommandState == PWCommandState.Success)
            {
                this._stackIsUp = false;
                if (this.NCModule != null)
                {
                    this.RemoveModuleFromList(this.NCModule.MacId);
                    this._NC = null;
                }
            }
        }



        /// <summary>
        /// An event that occurs when a network module that it knows reports itself as coming awake
        /// </summary>
        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;

        /// <summary>
        /// An event that occurs when a module has joined the network
        /// </summary>
        public event EventHandler<PWModuleJoinedNetworkEventArgs> ModuleJoinedNetwork;

        /// <summary>
        /// An event that occurs when a BroadcastPositionChange is received
        /// </summary>
        public event EventHandler<PWBroadcastGroupSwitchEventArgs> BroadcastGroupRelayPosition;


        /// <summary>
        /// An event that occurs when a sense report is received.
        /// </summary>
        public event EventHandler<PWSenseReportEventArgs> SenseReport;


        private void OnAnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
        {
            // Forwards the event to the module it names; subscribed in Initialise.
            e.Module.RaiseAnnounceAwake(e);
        }


        /// <summary>
        /// Switches the port to raw mode, sends a fixed byte sequence, waits one second, returns to
        /// default mode, queues an Immediately-priority stack status request and waits again. The
        /// caller is blocked for about two seconds. The stack status request throws IOException if
        /// the port is closed by then.
        /// </summary>
        public void ClearStickModus()
        {
            SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Raw);
            SendRawDataToPort(new byte[] { 0x04, 0x04, 0x00, 0x00, 0x17, 0x17, 0x00, 0x00, 0x18, 0x18, 0x00, 0x00, 0x04, 0x04, 0x00, 0x00, 0x17, 0x17, 0x00, 0x00, 0x18, 0x18, 0x00, 0x00 });
            System.Threading.Thread.Sleep(1000);
            SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Default);
            SendStackStatusRequest(null, null, PWRequestPriority.Immediately);
            System.Threading.Thread.Sleep(1000);
        }



    }
    #endregion
}
