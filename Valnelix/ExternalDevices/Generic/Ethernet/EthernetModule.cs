/*
 * Base for devices reached over TCP through an EthernetPort. ConnectTcp creates and opens the port
 * and wires its received, sent, error and timeout events into virtual On* handlers, which
 * subclasses override to parse replies; SendRawData writes bytes together with a tag. Decoded
 * values leave through ResponseParsed, which subclasses raise via
 * HandleExternalDeviceResponseParsedEvent. The four Read* methods do nothing here and are meant
 * for protocol subclasses to override. The serial number is the remote MAC address, found through
 * DNS and ARP and then cached.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Valnelix.IO.Ports;
using Valnelix.Util;

namespace Valnelix.ExternalDevices.Generic.Ethernet
{
    public abstract class EthernetModule : ExternalDevice
    {

        #region Constructors & Destructors

        /// <summary>
        /// Leaves Host and TcpPort unset, so they must be supplied through ConnectTcp(hostname,
        /// port) before a connection can be made.
        /// </summary>
        public EthernetModule(string guid)
            : base(guid)
        {

        }
        public EthernetModule(string guid, string host, int port)
            : base(guid)
        {
            Host = host;
            TcpPort = port;
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised through HandleExternalDeviceResponseParsedEvent, once for each value a subclass
        /// decodes from a reply.
        /// </summary>
        public event ExternalDeviceResponseParsedEventHandler ResponseParsed;
        /// <summary>
        /// ConnectTcp sets this to the connect time; only subclasses can change it.
        /// </summary>
        public DateTime LastDataReceivedTimeStamp { get; protected set; }
        #endregion

        #region Variables

        /// <summary>
        /// Passes through to the port. Without a port it reads 0 and drops writes, and because
        /// ConnectTcp builds a new port, a value set before connecting is not kept.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                if (port != null)
                {
                    return port.ReadTimeout;
                }
                return 0;
            }
            set
            {
                if (port != null)
                {
                    port.ReadTimeout = value;
                }
            }
        }

        /// <summary>
        /// Follows the same pass-through rule as ReadTimeout.
        /// </summary>
        public int WriteTimeout
        {
            get
            {
                if (port != null)
                {
                    return port.WriteTimeout;
                }
                return 0;
            }
            set
            {
                if (port != null)
                {
                    port.WriteTimeout = value;
                }
            }
        }

        public string Host { get; protected set; }

        public int TcpPort { get; protected set; }

        /// <summary>
        /// Null until ConnectTcp runs and again after Disconnect; every member that uses it checks
        /// for null first, except ConnectTcp, which replaces it.
        /// </summary>
        protected EthernetPort port;

        public bool IsConnected
        {
            get
            {
                return port != null && port.IsOpen;
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise it forwards the given sender and
        /// arguments unchanged.
        /// </summary>
        public void HandleExternalDeviceResponseParsedEvent(object sender, ExternalDeviceResponseParsedEventArgs e)
        {
            if (ResponseParsed != null)
            {
                ResponseParsed(sender, e);
            }
        }
        #endregion

        #region ReadConsumption

        /// <summary>
        /// Does nothing here; ModbusEthernetModule overrides these four methods to send a register
        /// read for the meter.
        /// </summary>
        public virtual void ReadEnergyUsage(ExternalMeter meter)
        {

        }
        public virtual void ReadPowerUsage(ExternalMeter meter)
        {

        }
        public virtual void ReadEnergyProduction(ExternalMeter meter)
        {

        }
        public virtual void ReadPowerProduction(ExternalMeter meter)
        {

        }
        #endregion

        #region MacAddress

        /// <summary>
        /// Cached after the first successful lookup and kept even if Host changes later.
        /// </summary>
        private MacAddress _macaddress;

        /// <summary>
        /// Resolves Host, takes the first IPv4 address in DNS order and asks ARP for its MAC.
        /// Returns null when nothing resolves, when no address is IPv4, or when anything throws; a
        /// null result is not cached, so later calls retry the lookup.
        /// </summary>
        public MacAddress GetRemoteMacAddress()
        {
            if (_macaddress != null)
            {
                return _macaddress;
            }
            try
            {
                IPAddress[] aIPs = Dns.GetHostAddresses(Host);
                if (aIPs.Length == 0)
                {
                    return null;
                }
                foreach (IPAddress aIP in aIPs)
                {
                    if (aIP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _macaddress = new MacAddress(PWWin32.GetMacUsingARP(aIP));
                        return _macaddress;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Returns an empty string when the MAC cannot be found; otherwise returns the MacAddress
        /// formatted with an empty-string argument.
        /// </summary>
        public override string GetSerialNumber()
        {
            MacAddress macAddress = this.GetRemoteMacAddress();
            if (macAddress == null)
            {
                return "";
            }
            return macAddress.ToString("");
        }

        #region OpenSerial/TCP/Disconnect
        /// <summary>
        /// Connects device using tcp connection
        /// </summary>
        /// <param name="hostname">hostname or ip address</param>
        /// <param name="port">port of tcp</param>
        public void ConnectTcp(string hostname, int port)
        {
            Host = hostname;
            TcpPort = port;
            ConnectTcp();
        }

        /// <summary>
        /// Connects device using parameters already set
        /// </summary>
        public void ConnectTcp()
        {

            // The field is assigned before Open and before the handlers and CommandTimeout are
            // set. If Open throws, port already holds the unopened instance, so IsConnected
            // reports false.
            port = new EthernetPort(Host, TcpPort);

            port.Open();

            port.CommandTimeout = 10000;
            // These subscriptions route port events into the virtual On* methods, which is how
            // subclasses receive replies.
            port.DataReceived += new EthernetDataReceivedEventHandler(OnDataReceived);
            port.DataSent += new EthernetDataSentEventHandler(OnDataSent);
            port.ErrorReceived += new EthernetErrorReceivedEventHandler(OnErrorReceived);
            port.TimeoutOccured += new EthernetTimeoutOccuredEventHandler(OnTimeoutOccured);
            LastDataReceivedTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Disconnects device
        /// </summary>
        public void Disconnect()
        {
            if (port == null)
            {
                return;
            }
            port.Close();
            // Clearing the field makes IsConnected false and makes SendRawData refuse further
            // writes until ConnectTcp runs again.
            port = null;
        }

        /// <summary>
        /// Sends raw data to the device
        /// </summary>
        /// <param name="data">array of byte to send to the device</param>
        /// <returns>boolean</returns>
        public bool SendRawData(object tag, byte[] data)
        {
            // Returns false only when not connected; true means the data was handed to Write, not
            // that the device answered.
            if (this.port == null || !port.IsOpen)
            {
                return false;
            }
            // The tag goes to the port with the data; ModbusEthernetModule later passes e.Tag from
            // the received event on to ParseReceivedData.
            port.Write(tag, data);
            return true;
        }
        #endregion


        #region Handle Tcp Events
        protected virtual void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
        {

        }
        protected virtual void OnDataSent(object sender, EthernetDataSentEventArgs e)
        {
            // A sent request is logged as a hexified block behind the arrow prefix that LogRaw
            // adds; a null or empty request is logged in red as an output failure.
            if (e.RequestData != null && e.RequestData.Length > 0)
            {
                LogRaw(DataInfo.OutputSuccess, Valnelix.Utils.Conversions.Conversion.HexifyBlock(e.RequestData, 8, "--> ") + "\r\n");
            }
            else
            {
                LogRaw(DataInfo.OutputFail, "[no data]\r\n");
            }
        }
        protected virtual void OnErrorReceived(object sender, EthernetErrorReceivedEventArgs e)
        {

        }
        protected virtual void OnTimeoutOccured(object sender, EthernetTimeoutOccuredEventArgs e)
        {

        }
        #endregion
    }
}
