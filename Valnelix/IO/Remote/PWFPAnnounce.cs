namespace Valnelix.IO.Remote
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Threading;
    using System.Diagnostics;

    using System.Net;
    using System.Net.Sockets;

    using Valnelix.Debug;
    using Valnelix.Util;
    using Valnelix.Common;
    using Valnelix.Util;
    using System.Xml;

    // ----------------------------------------------------
    public static class PWFPAnnounce
    {
        /// <summary>
        /// The multicast address to use.
        /// </summary>
        public static string MulticastAddress = "224.0.0.1";

        /// <summary>
        /// The UDP port to use for multicast datagrams. Normally, this should be between 49152 and 65535
        /// </summary>
        public static int MulticastPort = 4096;

        /// <summary>
        /// Raised on a listener thread for every accepted reply, including repeats from the same
        /// device.
        /// </summary>
        public delegate void ModuleFoundHandler(PWFPInfo minfo);
        public static event ModuleFoundHandler onModuleFound;

        class Flag
        {
            public bool Value;

            public Flag()
            {
                Value = false;
            }
            public Flag(bool init)
            {
                Value = init;
            }
        }
    
        public class PWFPInfo
        {
            public string Name;
            public string Type;
            public string Mac;
            public string Serial;
            public string IPAddress;
            public string Port;
            public string Extra;

            public object Custom;
            public PWFPInfo() 
            {
            
            }
            
            public PWFPInfo(string data)
            {
                if (!data.StartsWith("<?xml"))
                {
                    // The prolog is prepended so replies sent without an XML declaration still
                    // load the same way.
                    data = "<?xml version=\"1.0\"?>" + data;
                }

                XmlDocument xml = new XmlDocument();
                // With no resolver, external entities and DTDs named in a reply are not fetched.
                xml.XmlResolver = null;
          
                try
                {
                    xml.LoadXml(data);
                    XmlNode root = xml.DocumentElement.OwnerDocument.SelectSingleNode("/mcastinfo");
                    Type = root.SelectSingleNode("Type").InnerText;
                    Mac = root.SelectSingleNode("MAC").InnerText;
                    // Serial is the MAC with ':' and '-' removed; it is the key for PWFPs and
                    // PWFPIPs. Example: "00:1A:2B:3C:4D:5E" gives "001A2B3C4D5E".
                    Serial = Mac.Replace(":","").Replace("-","");
                    IPAddress = root.SelectSingleNode("IP").InnerText;
                    Extra = root.SelectSingleNode("AI").InnerText;
                    string[] parts = Extra.Split(':');
                    // AI is split on ':' and its third field is the port. Example: "a:b:8080"
                    // gives "8080". With fewer than three fields the port is "80".
                    Port = parts.Length > 2 ? parts[2] : "80";


                    // Example: Type "M" with MAC "00:1A:2B:3C:4D:5E" gives "M_001A2B3C4D5E". Only
                    // ':' is removed here, so hyphens stay in Name.
                    Name = string.Format("{0}_{1}", Type, Mac.Replace(":", ""));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("MCAST: Error: {0}", ex.Message));
                    // An empty Name marks a failed parse. The listener drops any reply whose Name
                    // has 3 characters or fewer.
                    Name = "";
                }
            }
        }

        public static Dictionary<string, PWFPInfo> PWFPs = new Dictionary<string, PWFPInfo>();

        public static Dictionary<string, string> PWFPIPs = new Dictionary<string, string>();
  
        /// <summary>
        /// Returns null when the serial is unknown. The serial must be in the
        /// MAC-without-separators form, and a null key makes the dictionary throw.
        /// </summary>
        public static PWFPInfo GetMeter(string serial)
        {
            PWFPInfo p = null;
            lock (PWFPs)
            {
                if (PWFPs.ContainsKey(serial))
                {
                    p = PWFPs[serial];
                }
            }

            return p;
        }

        public static PWFPInfo GetMeter(string serial, string type)
        {
            PWFPInfo p = null;
            lock (PWFPs)
            {
                if (PWFPs.ContainsKey(serial))
                {
                    p = PWFPs[serial];
                    // A matching serial with a different Type counts as not found.
                    if (p.Type != type) p = null;
                }

            }
 
            return p;
        }

        public static bool _quit = false;

        private static Dictionary<string, Thread> _requesterThreads = new Dictionary<string, Thread>();

        /// <summary>
        /// Start a thread per local address to send out invitations.
        /// </summary>
        public static void Start()
        {
            _quit = false;
            try
            {
                Thread requester;

                foreach (IPAddress localip in Util.GetLocalIPAddresses())
                {
                    // This keeps one requester per local address. The entry is removed when the
                    // thread ends, so a later Start can begin it again.
                    if (!_requesterThreads.ContainsKey(localip.ToString()))
                    {
                        requester = new Thread(_RequestThread);
                        _requesterThreads[localip.ToString()] = requester;
                        requester.IsBackground = true;
                        requester.Start(new object[] { localip });
                        // The 100 ms pause staggers thread and socket start-up across interfaces.
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
            }



        }

        public static void Quit()
        {
            _quit = true;
        }


        private static void _RequestThread(object data)
        {
            // The thread returns silently unless it is given exactly one argument, the local
            // address.
            if (!(data is object[]) || ((object[])data).Length != 1) return;

            IPAddress localip = (data as object[])[0] as IPAddress;

            Thread listner = new Thread(_ListnerThread);
            listner.IsBackground = true;
            Flag listnerflag = new Flag();

            Socket listnersocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            listner.Start(new object[] { localip, listnersocket, listnerflag, new Flag() });

            Socket send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            
            try
            {
                // Create IP addresses
                IPAddress multicastaddress = IPAddress.Parse(MulticastAddress);

                // Creates a byte array of our data we will send to the multicast end point
                byte[] m_Data = PWBin.StrToByteArray("PWFP");

            
                // Reserves a Endpoint on the local IP address
                EndPoint ep = new IPEndPoint(localip, 0);

                // Binds the server end to the Socket
                send.Bind(ep);

                // Attach the socket to the socket option, set the multicast address and group
                send.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastaddress, localip));

                // Create a new IPEndPoint with the multicast address and set the data port
                IPEndPoint remote_ep = new IPEndPoint(multicastaddress, MulticastPort);

                //
                // need to keep on sending but not forever!
                //
                DateTime until = DateTime.Now.AddMinutes(120);

                // One query every 10 s for 120 minutes, up to 720 sends per interface.
                while (DateTime.Now < until)
                {
                    // Send our byte data to the remote endpoint
                    send.SendTo(m_Data, remote_ep);
                    Thread.Sleep(10000);
                }

                send.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(multicastaddress, localip));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MCAST Requester: {0}", ex.Message));

            }

            send.Close();
            listnerflag.Value = true;
            listnersocket.Close();


            // The short pause lets the listener see the closed socket before it is aborted.
            Thread.Sleep(100);
            listner.Abort();
            while (listner.IsAlive)
            {
                Thread.Sleep(100);
            }


            // Removing the entry lets Start create a new requester for this address.
            _requesterThreads.Remove(localip.ToString());
        }
  


        public static PWFPInfo QueryForModule(string serial, bool requery)
        {
            // When requery is false, the network is queried only while the table is empty;
            // otherwise the stored entry is returned.
            if (requery || PWFPs.Count == 0) QueryForModule(serial);

            return GetMeter(serial);
        }

        static bool _busy = false;
        static bool _unusableIP = false;
        public static bool QueryForModule(string serial)
        {
            // A caller arriving during a query waits for it to finish instead of sending again.
            // The result then reflects whatever the table holds.
            if (_busy)
            {
                //
                // we are busy... wait until it becomes available
                //
                while (_busy)
                {
                    Thread.Sleep(100);
                }
            }
            else
            {
                _busy = true;

                try
                {
                    foreach (IPAddress localip in Util.GetLocalIPAddresses())
                    {
                        QueryForModule(localip, serial);
                    }
                }
                catch (Exception)
                {
                }

                _busy = false;
            }

            // The result is true if any device is known, not only the one asked for.
            return (PWFPs.Count > 0);
        }

       


        private static void QueryForModule(IPAddress localip, string serial)
        {
            //
            // Create a thread to listen for data on the multicast socket
            // 

            Thread listner = new Thread(_ListnerThread);
            listner.IsBackground = true;

            //
            // This flag will be used in the thread. To make sure not
            // to send a static flag so I send a refernce to a Flag object.
            //
            Flag listnerflag = new Flag();
            Flag found = new Flag();

            Socket listnersocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            listner.Start(new object[] { localip, listnersocket, listnerflag, found });


            Socket send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            try
            {
                // Create IP addresses
                IPAddress multicastaddress = IPAddress.Parse(MulticastAddress);

                // A null serial sends the general "PWFP" query, which every device answers.
                if (serial != null)
                {
                    // This reverses the Serial form so the query text matches the MAC the device
                    // reports. Example: "001a2b3c4d5e" becomes "00:1A:2B:3C:4D:5E". The serial
                    // needs at least 12 characters, otherwise Substring throws and the catch below
                    // sets _unusableIP.
                    serial = serial.Substring(0, 2) + ":" + serial.Substring(2, 2) + ":" + serial.Substring(4, 2) + ":" + serial.Substring(6, 2) + ":" + serial.Substring(8, 2) + ":" + serial.Substring(10, 2);
                    serial = serial.ToUpper();
                }
                else
                {
                    serial = "PWFP";
                }

                Tracing.Trace(localip.ToString(), " --> ", "MCAST: " + serial);

                // Creates a byte array of our data we will send to the multicast end point
                byte[] m_Data = PWBin.StrToByteArray(serial);

                // Reserves a Endpoint on the local IP address
                EndPoint ep = new IPEndPoint(localip, 0);

                // Binds the server end to the Socket
                send.Bind(ep);

                // Attach the socket to the socket option, set the multicast address and group
                send.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastaddress, localip));

                // Create a new IPEndPoint with the multicast address and set the data port
                IPEndPoint remote_ep = new IPEndPoint(multicastaddress, MulticastPort);

                //
                // need to keep on sending until found
                // send up to 4 times
                //
                for (int count = 0; !found.Value && count < 4; count++)
                {
                    // Send our byte data to the remote endpoint
                    send.SendTo(m_Data, remote_ep);

                    Thread.Sleep(1000);
                }

                listnerflag.Value = true;

                send.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(multicastaddress, localip));
            }
            catch (Exception ex)
            {
                Tracing.Trace(localip.ToString(), " ERR ", "MCAST Requester: {0}", ex.Message);
                _unusableIP = true;
            }

            // The stop flag is set before the socket is closed. The ReceiveFrom that then fails is
            // treated as shutdown, not logged as an error.
            listnerflag.Value = true;
            send.Close();
            listnersocket.Close();


            // The listener is aborted and then waited for, so it has ended before this method
            // returns.
            Thread.Sleep(100);
            listner.Abort();
            while (listner.IsAlive)
            {
                Thread.Sleep(100);
            }
        }
    
        private static void _ListnerThread(object data)
        {
            // The thread expects exactly four arguments: address, socket, stop flag and found
            // flag. Otherwise it returns without listening.
            if (!(data is object[]) || ((object[])data).Length != 4) return;

            IPAddress localip = (data as object[])[0] as IPAddress;
            Socket listen = (data as object[])[1] as Socket;
            Flag stop     = (data as object[])[2] as Flag;
            Flag found    = (data as object[])[3] as Flag;

            try
            {
                // Create IP addresses
                IPAddress multicastaddress = IPAddress.Parse(MulticastAddress);

                // Reserves a Endpoint for listening on the local IP address and multicast Port 
                EndPoint ep = new IPEndPoint(localip, MulticastPort);

                // This byte array will serve as a data buffer.
                byte[] receivebuffer = new byte[1024];

                // Binds the server end to the Socket
                listen.Bind(ep);

                // Attach the socket to the socket option, set the multicast address and group
                listen.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastaddress, localip));

                // Create a new IPEndPoint with the multicast address and set the data port
                IPEndPoint remote_ep = new IPEndPoint(multicastaddress, MulticastPort);

                // Create a temp remote point that will be updated by listening
                EndPoint temp_remote_ep = new IPEndPoint(IPAddress.Any, 0);


                while (!stop.Value)
                {
                    try
                    {
                        int bytesrecieved = listen.ReceiveFrom(receivebuffer, ref temp_remote_ep);


                        // The listener also receives this host's own multicast datagrams, so
                        // anything sent from the local address is skipped.
                        if (bytesrecieved == 0 || ((IPEndPoint)temp_remote_ep).Address.ToString() == localip.ToString())
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        string xml = Encoding.ASCII.GetString(receivebuffer, 0, bytesrecieved).Trim();

                        if (bytesrecieved > 0) Tracing.Trace(localip.ToString(), " <-- ", "MCAST: received {0}", xml);

                        // Only device replies contain "PWFP-". Other traffic, including plain
                        // queries, is ignored, followed by a 5 s pause.
                        if (!xml.Contains("PWFP-"))
                        {
                            Thread.Sleep(5000);
                            continue;
                        }

                        PWFPInfo minfo = new PWFPInfo(xml);

                        if (minfo.Name.Length <= 3)
                        {
                            Thread.Sleep(5000);
                            continue;
                        }
                        // onModuleFound runs on the listener thread while PWFPs is locked. A
                        // handler that blocks also blocks GetMeter callers on other threads.
                        lock (PWFPs)
                        {
                            PWFPs[minfo.Serial] = minfo;
                            if (onModuleFound != null)
                            {
                                onModuleFound(minfo);
                            }

                            // Setting found ends the query loop in QueryForModule early.
                            found.Value = true;

                        }
                        lock (PWFPIPs)
                        {
                            PWFPIPs[minfo.Serial] = minfo.IPAddress;
                            Tracing.Trace(localip.ToString(), " <-- ", "MCAST: {0}={1}", minfo.Name, minfo.IPAddress);
          
                        }

                    }
                    catch (Exception ex)
                    {
                        // The closed socket makes ReceiveFrom throw during shutdown, so the loop
                        // exits quietly.
                        if (stop.Value) break;

                        Tracing.Trace(localip.ToString(), " ERR ", "MCAST Listner: {0}", ex.Message);
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!stop.Value)
                {
                    string msg = ex.Message;
                    Tracing.Trace(localip.ToString(), " <-- ", "MCAST: {0}", msg);
                    Trace.WriteLine(string.Format("MCAST Listner: {0}", msg));
                }
            }

            listen.Close();
        }  
    }
}
