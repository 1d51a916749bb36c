using System;
using System.Collections.Generic;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands;
using Valnelix.IO.Data;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;


namespace Valnelix.IO.Network {
	/// <summary>
	/// Wraps one module on the network and sends its requests through the network interface the
	/// module belongs to. A module whose MacId matches the third-party prefix is built as
	/// ThirdPartyModuleInterface instead.
	/// </summary>
	public class PWModuleInterface : IDisposable  {

		private PWNetworkInterface _networkInterface;

			private PWModuleType _ModuleType = PWModuleType.Unknown;
			private PWModuleInfoResult _ModuleInfo;
			private DateTime? _ResidingImageTimestamp = null;
            private PWSimpleVersion _commandVersion = new PWSimpleVersion(1, 0);
		/// <summary>
		/// Only the top three bytes take part in the compare, because IsThirdParty masks the MacId
		/// with 0xFFFFFF0000000000 first.
		/// </summary>
		private const ulong LGR_MANIFACTURER_ID = 0x0004740000000000;

		#region IsThirdParty

		/// <summary>
		/// Check if the given macid is a module of a thirdparty
		/// </summary>
		/// <param name="pvMacId">The given macID</param>
		/// <returns>True if it is a third party, false otherwise.</returns>
		public static bool IsThirdParty(UInt64 pvMacId) {
			// For example 0x0004740123456789 masks to 0x0004740000000000 and counts as third
			// party, while 0x000D6F0000000001 does not.
			return ((pvMacId & 0xFFFFFF0000000000) == LGR_MANIFACTURER_ID);
		}

		#endregion



		#region Factories
		/// <summary>
		/// Create a module instance
		/// </summary>
		/// <param name="sender">The network interface</param>
		/// <param name="pvData">The Module data</param>
		/// <returns>A module instance</returns>
		public static PWModuleInterface CreateModuleInstance(PWNetworkInterface sender, PWModuleData pvData) {
			// The MacId decides the concrete class, so callers must create modules through these
			// factories and not through the constructors directly.
			if(IsThirdParty(pvData.MacId)) {
				return new ThirdPartyModuleInterface(sender, pvData);
			}
			return new PWModuleInterface(sender, pvData);
		}

		/// <summary>
		/// Create a module instance
		/// </summary>
		/// <param name="sender">The network interface</param>
		/// <param name="pvMacId">The module's id</param>
		/// <returns>A module instance</returns>
		public static PWModuleInterface CreateModuleInstance(PWNetworkInterface sender, UInt64 pvMacId) {
			if(IsThirdParty(pvMacId)) {
				return new ThirdPartyModuleInterface(sender, pvMacId);
			}
			return new PWModuleInterface(sender, pvMacId);
		}
		#endregion

		#region Settings

        /// <summary>
        /// Returns the Settings of this module
        /// </summary>
        public PWModuleSettings Settings {
            get {
                // A module with no network interface has no settings and gets null here, so
                // callers must check for null.
                if (NetworkInterface != null)
                    return NetworkInterface.Settings(this.ModuleType);
                else
                    return null;
            }
        }

		#endregion

		#region ModuleInfo
		
		/// <summary>
		/// returns / sets the latest ModuleInfo
		/// </summary>
        public virtual PWModuleInfoResult ModuleInfo {
            get {
                return _ModuleInfo;
            }
            internal set {
                _ModuleInfo = value;
                // Setting null clears the info and leaves ModuleType and CommandGroupVersion as
                // they were.
                if (_ModuleInfo == null) { return; };
                // A result without a Version is dropped in full, because the command version below
                // could not be read from it.
                if (_ModuleInfo.Version == null) {
                    _ModuleInfo = null;
                    return;
                }
                // ModuleType is set before the version, and its setter may replace the Specialized
                // interface.
                ModuleType = _ModuleInfo.ModuleType;
                CommandGroupVersion = _ModuleInfo.Version.CommandVersion;
            }
        }

		#endregion

		#region MacId
		
		/// <summary>
		/// returns the MacId of the module (READ ONLY)
		/// </summary>
		public UInt64 MacId {
			get;
			protected set;
		}

		#endregion

		#region Specialized

		/// <summary>
		/// Gets the specialized interface of this module, this is based on type of module. This method returns
		/// null if the device does not have any specialized interface
		/// </summary>
		public virtual PWAbstractSpecialized Specialized {
			get;
			private set;
		}

		#endregion

		#region CommandGroupVersion

		/// <summary>
		/// Gets / Sets the Commands support version of this module. 
		/// </summary>
		public virtual PWSimpleVersion CommandGroupVersion {
			get {
				return _commandVersion;
			}
			internal set {
				_commandVersion = value;
			}
		}

		#endregion

		#region EswActivated

		/// <summary>
		/// is set to true if this module has been succesfully activated
		/// </summary>
		public virtual bool EswActivated {
			get;
			internal set;
		}

		#endregion


		#region SupportedFeatures
		
		/// <summary>
		/// Gets / sets the feature set for this module
		/// </summary>
		public virtual PWFeatureSet SupportedFeatures {
			get;
			private set;
		}

		#endregion



		#region ModuleType

		/// <summary>
		/// Gets / sets the Mt of this module. Only internal set, since this is based on commands
		/// that the module returns
		/// </summary>
		public virtual PWModuleType ModuleType {
			get {
				return _ModuleType;
			}
			internal set {
				// Setting the same type again returns early, so the existing Specialized object
				// and its state are kept.
				if (_ModuleType == value) { return; }
				_ModuleType = value;
				// Each module type gets its own Specialized interface, and any type not listed
				// here gets null.
				switch (_ModuleType) {
					case PWModuleType.MC:
						Specialized = null;
						break;
					case PWModuleType.NR:
						Specialized = new PWNRInterface(this);
						break;
					case PWModuleType.NC:
						Specialized = new PWNCInterface(this);
						break;
					case PWModuleType.NRSwitch:
						Specialized = new PWPoweredSwitchInterface(this);
						break;
					case PWModuleType.SEDSwitch:
						Specialized = new PWSleepySwitchInterface(this);
						break;
					case PWModuleType.SEDSense:
						Specialized = new PWSenseInterface(this);
						break;
					case PWModuleType.SEDScan:
						Specialized = new PWScanInterface(this);
						break;
					case PWModuleType.SEDUnknown:
						Specialized = new PWSleepyEndDeviceInterface(this);
						break;
					default:
						Specialized = null;
						break;
				}
			}
		}

		#endregion

		#region Module Network interface

		/// <summary>
		/// Returns the networkinterface close to this module
		/// Can be null
		/// </summary>
		public PWNetworkInterface NetworkInterface {
			get {
				// When this object is itself the network interface, it reports itself as its own
				// interface.
				if (_networkInterface == null) {
					_networkInterface = this as PWNetworkInterface;
				}
				return _networkInterface;
			}
			set {
				// Moving to another interface takes the module out of the old list and adds it to
				// the new one. A network interface never moves itself.
				if (NetworkInterface != value && NetworkInterface != this) {
					NetworkInterface.RemoveModuleFromList(MacId);
					value.AddModule(this);
					_networkInterface = value;
				}
			}
		}

		#endregion

		#region ESW Window

		/// <summary>
		/// The timestamp of the firmware file that is in the active firmware position. If the
		/// result is null, the esw of module is string to recreate. Validation can also result in
		/// null. 
		/// </summary>
		public virtual DateTime? ResidingImageTimestamp {
			get {
				return _ResidingImageTimestamp;
			}
			internal set {
				_ResidingImageTimestamp = value;
			}
		}

		#endregion
		

		#region PWModuleInterface


		protected PWModuleInterface() { }

		/// <summary>
		/// Only the MacId is set here, so the type, info and features stay unknown until requests
		/// or loaded data fill them in.
		/// </summary>
		internal PWModuleInterface(PWNetworkInterface sender, UInt64 pvMacId) {
			_networkInterface = sender;
			MacId = pvMacId;
		}
		internal PWModuleInterface(PWNetworkInterface sender, PWModuleData pvData) {
			_networkInterface = sender;
			LoadModuleData(pvData);
		}

		#endregion

		#region load/save module

		/// <summary>
		/// ModuleInfo values are written only when info is known. A missing timestamp is stored as
		/// DateTime.MinValue, and LoadModuleData turns that back into null.
		/// </summary>
		protected void SaveModuleData(PWModuleData pvData) {
			pvData.MacId = this.MacId;
			// This line needs a network interface; without one it throws.
			pvData.NetworkMacId = NetworkInterface.MacId;
			pvData.Properties["NodeType"] = ModuleType;
			pvData.CommandGroupVersion = CommandGroupVersion;
			pvData.SupportedFeatures = SupportedFeatures;
			if (ModuleInfo != null) {
				pvData.Properties["YearMonthMinute"] = ModuleInfo.YearMonthMinute;
				pvData.Properties["Hz"] = ModuleInfo.Hz;
				pvData.Properties["Moment"] = ModuleInfo.Moment;
				pvData.Properties["PN"] = ModuleInfo.PN;
				if (ModuleInfo.Timestamp != null) {
					pvData.Properties["Timestamp"] = ModuleInfo.Timestamp.Value;
				} else {
					pvData.Properties["Timestamp"] = DateTime.MinValue;
				}
			}
			if (Specialized != null) { Specialized.SaveData(pvData); }

		}

		/// <summary>
		/// MacId is set before the try block, so it is kept even when the rest of the data fails to
		/// load.
		/// </summary>
		protected void LoadModuleData(PWModuleData pvData) {
			MacId = pvData.MacId;
			try {
				SupportedFeatures = pvData.SupportedFeatures;
				// NodeType may be stored as the enum value or as its name. The name is parsed
				// without regard to case.
				if (pvData.Properties.ContainsKey("NodeType") && pvData.Properties["NodeType"] is PWModuleType) {
					ModuleType = (PWModuleType)pvData.Properties["NodeType"];
				} else if (pvData.Properties.ContainsKey("NodeType") && pvData.Properties["NodeType"] is string) {
					ModuleType = (PWModuleType)Enum.Parse(typeof(PWModuleType), pvData.Properties["NodeType"].ToString(), true);
				}

				// Module info is rebuilt only when all five keys are present. If any key is
				// missing, ModuleInfo stays unset.
				if (pvData.Properties.ContainsKey("YearMonthMinute") && pvData.Properties.ContainsKey("Hz") && pvData.Properties.ContainsKey("Moment") && pvData.Properties.ContainsKey("PN") && pvData.Properties.ContainsKey("Timestamp")) {
					PWClockInfo YearMonthMinute;
					PWBasicModuleHz Hz;
					if (pvData.Properties["YearMonthMinute"] is PWClockInfo) {
						YearMonthMinute = (PWClockInfo)pvData.Properties["YearMonthMinute"];
					} else {
						NetworkInterface.LogMessage("YearMonthMinute is not a PWClockInfo", PWMessageType.HostDataException);
						// This exception and the ones below go to the catch at the end. Everything
						// after the throw is skipped, including Specialized.LoadData.
						throw new ArgumentException("YearMonthMinute is not a PWClockInfo");
					}
					if (pvData.Properties["Hz"] is PWBasicModuleHz) {
						Hz = (PWBasicModuleHz)pvData.Properties["Hz"];
					} else {
						NetworkInterface.LogMessage("Hz is not a PWBasicModuleHz", PWMessageType.HostDataException);
						throw new ArgumentException("Hz is not a PWBasicModuleHz");
					}
					DateTime Moment;
					if (pvData.Properties["Moment"] is DateTime) {
						Moment = (DateTime)pvData.Properties["Moment"];
					} else {
						NetworkInterface.LogMessage("Moment is not a DateTime", PWMessageType.HostDataException);
						throw new ArgumentException("Moment is not a DateTime");
					}
					string PN;
					if (pvData.Properties["PN"] is string) {
						PN = (string)pvData.Properties["PN"];
                        // The stored part number has its dashes removed, so a value such as
                        // "12-34-56" becomes "123456".
                        PN = PN.Replace("-", "");
					} else {
						NetworkInterface.LogMessage("PN is not a string", PWMessageType.HostDataException);
						throw new ArgumentException("PN is not a string");
					}
					DateTime? Timestamp;
					if (pvData.Properties["Timestamp"] is DateTime) {
						Timestamp = (DateTime)pvData.Properties["Timestamp"];
						// DateTime.MinValue is how SaveModuleData writes a missing timestamp, so
						// it is read back as null.
						if (Timestamp == DateTime.MinValue) { Timestamp = null; }
					} else {
                        Timestamp = null;
					}
					// The ModuleType must be set already when this info is built, which is why
					// NodeType is loaded first.
					ModuleInfo = new PWModuleInfoResult(this, YearMonthMinute, 0, false, Hz, PN, Timestamp, ModuleType);
				}

				// Specialized exists only after ModuleType has been set above, so the order here
				// matters.
				if (Specialized != null) { Specialized.LoadData(pvData); }
			} catch (Exception exc) {
                // Load errors are logged and swallowed, so the caller gets a module that may be
                // only partly loaded.
                NetworkInterface.LogMessage("Following exception occured while loading modules: " + exc.Message, PWMessageType.HostDataException);
            }
		}
		#endregion



		#region Ping.req / Pong


		/// <summary>
		/// Sends a ping request to this module
		/// </summary>
		/// <param name="tag">User defined tag</param>
		/// <param name="resultHandler">ResultHandler for the result</param>
		/// <param name="priority">The Send priority of this command</param>
		/// <returns>The Command Handle of the command</returns>
		public virtual UInt64 SendPingRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {

			NetworkInterface.ThrowCommandCheck(true, false);

			ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IPingRequest>(this); 
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;

		}

		#endregion

		#region GetFeatureSet.req / .cfm


		/// <summary>
		/// Sends a get-featureSet request to this module
		/// </summary>
		/// <param name="tag">User Defined tag</param>
		/// <param name="resultHandler">A result handler to retrieve the requested featureSet</param>
		/// <param name="priority">The Send priority of this command</param>
		/// <returns>The Command Handle of the command</returns>
		public virtual UInt64 SendGetFeatureSetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			NetworkInterface.ThrowCommandCheck(true, false);
			// The internal handler is combined ahead of the caller's handler, so SupportedFeatures
			// is already updated when the caller's handler runs.
			resultHandler = AfterGetFeatureSetRequest + resultHandler;
			ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IGetFeatureSetRequest>(this);
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;
		}

        private void AfterGetFeatureSetRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success) {
                PWGetFeatureSetResult result = e.CommandResult as PWGetFeatureSetResult;
                // A success that carries no feature-set result clears the features to 0.
                SupportedFeatures = result == null ? (PWFeatureSet)0 : result.SupportedFeatureSet;
            }
        }
        #endregion

        #region ModuleInfo.req / .cfm

        /// <summary>
        /// Sends a module-info-request to this module
        /// </summary>
        /// <param name="tag">The User Defined tag</param>
        /// <param name="ResultHandler">The resulthandler for the result</param>
        /// <param name="priority">The Send priority of this command</param>
        /// <returns>The Command Handle of the command</returns>
        public virtual UInt64 SendModuleInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
            // The internal handler runs first, so ModuleInfo is updated before the caller's
            // handler runs.
            resultHandler = AfterModuleInfoRequest + resultHandler;

            ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IModuleInfoRequest>(this);
            CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
            CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
            return CommandInfo.CommandHandle;
        }

        private void AfterModuleInfoRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWModuleInfoResult) {
                PWModuleInfoResult result = (PWModuleInfoResult)e.CommandResult;
                ModuleInfo = result;
            }
        }
        #endregion

        #region Esw.Activate.req(49055) / .cfm
        /// <summary>
        /// Sends a SendActivateEswImageRequest to this module
        /// </summary>
        /// <param name="tag">The User Defined tag</param>
        /// <param name="ResultHandler">The resulthandler for the result</param>
        /// <param name="priority">The Send priority of this command</param>
        /// <returns>The Command Handle of the command</returns>
        public virtual UInt64 SendEswImageActivateRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
            NetworkInterface.ThrowCommandCheck(true, false);

			// A byte can never be above 255, so in practice this rejects only a delay of 0.
			if(delay < 1 || delay > 255) {
				NetworkInterface.LogMessage("The delay value must be between 1-255", PWMessageType.IOException);
				throw new ArgumentOutOfRangeException("delay", "The Delay value must be between 1-255");
			}
			// Activation needs a timestamp from an earlier validation. Sending an image or
			// starting a new validation clears that timestamp.
			if(ResidingImageTimestamp == null){
				NetworkInterface.LogMessage("This module has no residing timestamp, validate first before activating", PWMessageType.IOWarning);
				throw new ArgumentException("No residing timestamp. Validate first before activating");
			}
			
			// Every device type that knows this image timestamp is checked. The type must match
			// only when that protocol's default command group is 2.2 or higher.
			foreach(KeyValuePair<PWModuleType, Dictionary<DateTime, PWSupportedProtocols>> ProtoPair in ProtocolDefinition.Instance.DeviceToProtocols){
				if(ProtoPair.Value.ContainsKey(this.ResidingImageTimestamp.Value) == true){
					PWComplexVersion compVersion = ProtoPair.Value[this.ResidingImageTimestamp.Value].DefaultVersion;
					if((compVersion.CommandGroupMajor == 2 && compVersion.CommandGroupMinor >= 2) || compVersion.CommandGroupMajor > 2){
						if(ProtoPair.Key != this.ModuleType){
							throw new ArgumentException("The residing image is not valid for the " + ModuleType.ToString() + " module type");
						}
					}
				}
			}
			resultHandler = AfterEswImageActivateRequest + resultHandler;
			ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IESWActivateRequest>(this);
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.SetExtraParameters(delay);
			CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;
        }

        /// <summary>
        /// Called after the result of the Activation is known
        /// </summary>
        /// <param name="sender">The default sender</param>
        /// <param name="commandHandle">The handle of the command that was sent</param>
        /// <param name="e">The result that was received</param>
		protected virtual void AfterEswImageActivateRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e){
			if(e.CommandState == PWCommandState.Success){
				EswActivated = true;
                // ModuleInfo is cleared so that the next module-info request shows the state after
                // activation.
                ModuleInfo = null;//reset to detect changes
			}
		}
		#endregion

		#region Esw.Validate.req(49052) / .cfm
		/// <summary>
		/// Sends a SendValidateEswImageRequest to this module
		/// </summary>
		/// <param name="tag">The User Defined tag</param>
		/// <param name="ResultHandler">The resulthandler for the result</param>
		/// <param name="priority">The Send priority of this command</param>
		/// <returns>The Command Handle of the command</returns>
        public virtual UInt64 SendEswImageValidationRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
            NetworkInterface.ThrowCommandCheck(true, false);
			// The timestamp is cleared before sending, so a failed validation leaves it null and
			// blocks activation.
			ResidingImageTimestamp = null;
			resultHandler = AfterEswImageValidationRequest + resultHandler;
			ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IESWValidateRequest>(this);
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;
        }

        private void AfterEswImageValidationRequest(object Sender, ulong CommandHandle, PWCommandResultEventArgs e) {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWEswImageValidationResult) {
                PWEswImageValidationResult result = (PWEswImageValidationResult)e.CommandResult;
				// This writes the field directly and skips the virtual setter.
				_ResidingImageTimestamp = result.Timestamp;
            }
        }
		#endregion

		#region Reset.req(29956) / .cfm
		/// <summary>
		/// Sends a SendResetRequest to this module
		/// </summary>
		/// <param name="tag">The User Defined tag</param>
		/// <param name="ResultHandler">The resulthandler for the result</param>
		/// <param name="priority">The Send priority of this command</param>
		public virtual UInt64 SendResetRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
			NetworkInterface.ThrowCommandCheck(true, false);

			if(delay < 1 || delay > 255) {
				NetworkInterface.LogMessage("The delay value must be between 1-255", PWMessageType.IOException);
				throw new ArgumentOutOfRangeException("delay", "The Delay value must be between 1-255");
			}

            // A reset is refused until module info has been read at least once.
            if (ModuleInfo == null) {
                NetworkInterface.LogMessage("ModuleInfo must be known", PWMessageType.IOException);
                throw new System.InvalidOperationException("Module info unkown");
            }
            
            ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IResetRequest>(this);
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.SetExtraParameters(delay);
            CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;
		}
		#endregion

		#region Esw.Image.req(47120) / .cfm
		/// <summary>
		/// Sends a SendEswImageSendRequest to this module
		/// </summary>
		/// <param name="tag">The User Defined tag</param>
		/// <param name="ResultHandler">The resulthandler for the result</param>
		/// <param name="priority">The Send priority of this command</param>
		public virtual UInt64 SendEswImageSendRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			NetworkInterface.ThrowCommandCheck(true, false);

			// A network interface is itself a module, and it cannot be sent an image.
			if (this is PWNetworkInterface) {
				NetworkInterface.LogMessage("Can't send a Esw image to the Master Controller", PWMessageType.IOException);
				throw new System.IO.IOException("Can't send a Esw image to the Master Controller");
			}			
			// The image is sent from the network interface, so that interface must have a
			// validated timestamp.
			if (NetworkInterface.ResidingImageTimestamp == null) {
				NetworkInterface.LogMessage("This MC has no residing timestamp, validate first before sending to module", PWMessageType.IOWarning);
				throw new ArgumentException("No residing timestamp on MC. Validate first before sending to module");
			}

			// The image this module holds is about to change, so it has to be validated again
			// before activation.
			_ResidingImageTimestamp = null;
            ISendableCommand CommandInfo = PWCommandFactory.Instance.CreateSendableCommand<IESWSendRequest>(this);
			CommandInfo.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			CommandInfo.SetExtraParameters(this);
			CommandInfo.RequestProtocol.Enqueue(NetworkInterface);
			return CommandInfo.CommandHandle;
		}
		#endregion

		#region Requests at the command's default priority

		public UInt64 SendEswImageActivateRequest(object tag, PWCommandResultHandler resultHandler, byte delay) {
			return SendEswImageActivateRequest(tag, resultHandler, PWRequestPriority.Default, delay);
		}

		public UInt64 SendEswImageValidationRequest(object tag, PWCommandResultHandler resultHandler) {
			return SendEswImageValidationRequest(tag, resultHandler, PWRequestPriority.Default);
		}

		public UInt64 SendResetRequest(object tag, PWCommandResultHandler resultHandler, byte delay) {
			return SendResetRequest(tag, resultHandler, PWRequestPriority.Default, delay);
		}

		public UInt64 SendEswImageSendRequest(object tag, PWCommandResultHandler resultHandler) {
			return SendEswImageSendRequest(tag, resultHandler, PWRequestPriority.Default);
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Save this module's data into the default storage object
		/// </summary>
		internal virtual void SaveData() {
			// Storage is checked before any data is built, so a missing store fails without saving
			// anything.
			if (PWNetworks.Instance.Storage == null) {
				NetworkInterface.LogMessage("Storage is null", PWMessageType.HostDataException);
				throw new ArgumentException("Storage is null");
			}
			PWModuleData NewData = new PWModuleData();
			SaveModuleData(NewData);
			PWNetworks.Instance.Storage.SaveModule(NewData);
		}

		#endregion

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the references are dropped. The module stays in its network interface's list.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				_networkInterface = null;
				this.Specialized = null;
				_ModuleInfo = null;
			}
		}
		#endregion

	}
}
