using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;
using Valnelix.ExternalDevices;
using System.IO.Ports;

namespace Valnelix.ExternalDevices
{
	/// <summary>
	/// Represents an External device.
	/// </summary>
	public abstract class ExternalDevice
	{

		#region Variables

		/// <summary>
		/// Error and succes reference
		/// </summary>
		protected SortedList references;

		/// <summary>
		/// The GUID of the External Device
		/// </summary>
		public string GUId;

        /// <summary>
        /// Meters keyed by an integer; the Meters property hands out a copy of the values, so
        /// callers cannot change this dictionary through it.
        /// </summary>
        protected Dictionary<int, ExternalMeter> meters = new Dictionary<int, ExternalMeter>();

		/// <summary>
		/// Settings of the External Device
		/// </summary>
		public virtual DeviceSettings Settings { get; protected set; }

		/// <summary>
		/// Meters of the External Device
		/// </summary>
		public IList<ExternalMeter> Meters
		{
			get
			{
				// A new list on every get: adding to or removing from the returned list does not
				// touch the stored meters.
				return new List<ExternalMeter>(meters.Values);
			}
		}

		#endregion
		#region Constructors & Deconstructors

		/// <summary>
		/// Constructor of ExternalDevice.
		/// </summary>
		public ExternalDevice(string guid)		{
			GUId = guid;
		}

		/// <summary>
		/// Deconstructor of the ExternalDevice.
		/// </summary>
		~ExternalDevice() {
		}
		#endregion

		#region Events
		/// <summary>
		/// Raw device data is logged.
		/// </summary>
		public event ExternalDeviceRawDataLoggedEventHandler RawDataLogged;

		/// <summary>
		/// Device log message is logged.
		/// </summary>
		public event ExternalDeviceTextDataLoggedEventHandler TextDataLogged;

        #endregion

		#region GetSerialNumber
		/// <summary>
		/// Returns the serial number of the device.
		/// </summary>
		/// <returns>System.String.</returns>
		public abstract string GetSerialNumber();
		#endregion

		#region AddReference
		/// <summary>
		/// Adds a reference.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <returns>System.Boolean.</returns>
		public bool AddReference(ExternalDeviceReference reference) {
			// The reference list is created lazily, so every reader below must treat a null list
			// as "no references yet".
			if (this.references == null)
			{
				this.references = new SortedList();
			}
			// Bus addresses must be unique; a second reference on the same address is refused
			// rather than overwriting the first.
			if (this.references.ContainsKey(reference.BusAddress)) {
				return false;
			}
			this.references.Add(reference.BusAddress, reference);
			return true;
		}
		#endregion

		#region ClearReferences
		/// <summary>
		/// Clears all references.
		/// </summary>
		/// <returns>System.Boolean.</returns>
		public bool ClearReferences() {
			// Replaces the list instead of setting it to null, so after clearing, the lookups
			// return empty results instead of null.
			this.references = new SortedList();
			return true;
		}
		#endregion

		#region FindReference
		/// <summary>
		/// Finds a specific reference.
		/// </summary>
		/// <param name="address">Bus address.</param>
		/// <returns>ExternalDeviceReference.</returns>
		public ExternalDeviceReference FindReference(byte address) {
			if (this.references == null) {
				return null;
			}
			// The SortedList is keyed by whatever type BusAddress has; this lookup uses a byte
			// key, so it only matches when BusAddress is also a byte, since boxed keys of
			// different types do not compare equal.
			if (!this.references.ContainsKey(address)) {
				return null;
			}
			return (ExternalDeviceReference)this.references[address];
		}
		#endregion

		#region GetListReferences
		/// <summary>
		/// Returns all references as a Dictionary list.
		/// </summary>
		/// <returns>Dictionary(of String, ExternalDeviceReference).</returns>
		public Dictionary<string, ExternalDeviceReference> GetListReferences() {
			// Null here means no reference was ever added, which differs from an empty list after
			// ClearReferences.
			List<ExternalDeviceReference> references = this.GetReferences();
			if (references == null) {
				return null;
			}
			Dictionary<string, ExternalDeviceReference> dic = new Dictionary<string, ExternalDeviceReference>();
			foreach (ExternalDeviceReference reference in references) {
				// Names must be unique: Dictionary.Add throws on a duplicate or a null name.
				dic.Add(reference.Name, reference);
			}
			return dic;
		}
		#endregion

		#region GetReferences
		/// <summary>
		/// Returns all references.
		/// </summary>
		/// <returns>Generic.List(of ExternalDeviceReference).</returns>
		public List<ExternalDeviceReference> GetReferences() {
			if (this.references == null) {
				return null;
			}
			List<ExternalDeviceReference> list = new List<ExternalDeviceReference>();
			// SortedList values come out ordered by bus address.
			foreach (ExternalDeviceReference reference in this.references.Values) {
				list.Add(reference);
			}
			return list;
		}
		#endregion

		#region RemoveReference
		/// <summary>
		/// Remove a specific reference.
		/// </summary>
		/// <param name="address">Bus address.</param>
		/// <returns>System.Boolean.</returns>
		public bool RemoveReference(byte address) {
			if (this.references == null) {
				return false;
			}
			if (!this.references.ContainsKey(address)) {
				return false;
			}
			this.references.Remove(address);
			return true;
		}
		#endregion

        #region ReplaceReference

        /// <summary>
        /// Replace a specific reference.
        /// </summary>
        /// <param name="address">The bus address.</param>
        /// <param name="reference">A new reference.</param>
        /// <returns>System.Boolean.</returns>
        public bool ReplaceReference(byte address, ExternalDeviceReference reference)
        {
            if (this.references == null)
            {
                return false;
            }
            // Only an existing address can be replaced; use AddReference for new ones. The new
            // reference's own BusAddress is not checked against the key.
            if (!this.references.ContainsKey(address))
            {
                return false;
            }
            this.references[address] = reference;
            return true;
        }
        #endregion

        #region LogRaw
        /// <summary>
		/// Logs raw message.
		/// </summary>
		/// <param name="dataInfo">External Device Info.</param>
		/// <param name="text">Device raw text.</param>
		protected void LogRaw(DataInfo dataInfo, string text) {
			// No subscriber means nothing to do; text is not even upper-cased.
			if (this.RawDataLogged == null) {
				return;
			}
			// The prefix shows direction ("<-- " input, "--> " output, blanks otherwise) and the
			// colour shows outcome: red for failure, green or blue for success. Any DataInfo value
			// not listed is dropped silently.
			switch (dataInfo) {
				case DataInfo.GeneralFail:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("    "+text.ToUpper(), Color.Red));
					break;

				case DataInfo.GeneralSuccess:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("    " + text.ToUpper(), Color.DarkGreen));
					break;

				case DataInfo.InputFail:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("<-- " + text.ToUpper(), Color.Red));
					break;

				case DataInfo.InputSuccess:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("<-- " + text.ToUpper(), Color.Blue));
					break;

				case DataInfo.OutputFail:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("--> " + text.ToUpper(), Color.Red));
					break;

				case DataInfo.OutputSuccess:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("--> " + text.ToUpper(), Color.DarkGreen));
					break;

				case DataInfo.Unknown:
					this.RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs("    "+text.ToUpper(), Color.Black));
					break;
			}
		}
		#endregion

		#region LogText
		/// <summary>
		/// Logs data regarding the communication issues or progress on the communication.
		/// </summary>
		/// <param name="text">Message.</param>
		/// <param name="color">Text color.</param>
		protected void LogText(string text, Color color) {
			// Text messages go to a separate event from raw traffic so a log view can show them
			// apart.
			if (this.TextDataLogged == null) {
				return;
			}
			this.TextDataLogged(this, new ExternalDeviceDataLoggedEventArgs(text, color));
		}
		#endregion

	}
}
