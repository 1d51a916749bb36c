/*
 * A serial-port transport built on System.IO.Ports.SerialPort. Open rebuilds the port from
 * GlobalSettings, attaches the receive and error handlers, and opens it. Incoming text is passed
 * to the base ReceivedRawData, either from the DataReceived event or, on Mono, from a background
 * polling thread. Send failures and serial errors are logged as fatal instead of thrown. Dispose
 * closes and releases the port and the base only once, guarded by a flag that also turns Close
 * into a no-op afterwards.
 */
using System;
using System.IO.Ports;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Communication
{
    internal class PWSerialPortInterface : PWAbstractSerialInterface, IDisposable
    {
        /// <summary>
        /// Set once Dispose has run; after that Close does nothing and Dispose does not repeat.
        /// </summary>
        private bool disposed;

        public PWSerialPortInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
            : base(pvPortIdentifier, pvNetworkInterface)
        {
        }

        private SerialPort _port;

        #region Implementation of IPWSerialInterface

        public override void Close()
        {
            // Errors from closing are swallowed, so Close never throws. Suppressing the base
            // stream's finalizer keeps it from running later against the already-closed port.
            if (!disposed && IsOpen())
                try
                {
                    GC.SuppressFinalize(_port.BaseStream);
                    _port.Close();
                }
                catch
                {
                }
        }

        public override bool Open()
        {
            // An already open port is closed first, so Open always builds a fresh SerialPort from
            // the current settings.
            if (IsOpen()) Close();
            try
            {
                // If the Close above failed silently, the port is still open here and Open returns
                // false.
                if (!IsOpen())
                {
                    _port = new SerialPort(PortIdentifier, GlobalSettings.SerialBaudRate, GlobalSettings.SerialParity);
                    _port.Encoding = GlobalSettings.SerialEncoding;
                    _port.DataBits = GlobalSettings.SerialDataBits;
                    _port.NewLine = GlobalSettings.SerialNewLine;
                    _port.ReadTimeout = GlobalSettings.SerialReadTimeout;
                    // The handlers are attached before Open so that no data or error raised right
                    // after opening is missed.
                    _port.ErrorReceived += _port_ErrorReceived;
                    _port.DataReceived += _port_DataReceived;
                    _port.Open();
                    // Mono never raises DataReceived, so there the port is read by a thread.
                    if (Type.GetType("Mono.Runtime") != null)
                    {
                        // The thread is a background thread so it does not keep the process alive,
                        // and its loop ends once the port closes.
                        System.Threading.Thread reader = new System.Threading.Thread(ReadPort);
                        reader.IsBackground = true;
                        reader.Start(_port);
                    }
                    return (true);
                }
                else
                    return (false);
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught and turned into false; other failures from Open, such
                // as UnauthorizedAccessException for a port already in use, reach the caller.
                System.Diagnostics.Trace.WriteLine("Exception occured: " + ex.Message);
                return (false);
            }
        }

        /// <summary>
        /// SerialPort raises this event on its own worker thread. ReadExisting returns whatever is
        /// buffered at that moment, so one chunk can hold part of a message or several messages.
        /// Read errors are swallowed.
        /// </summary>
        void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                ReceivedRawData(_port.ReadExisting());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Polls every 10 ms while the port is open. Any exception, such as the port closing during
        /// a read, ends the thread silently.
        /// </summary>
        void ReadPort(object pvPort)
        {
            SerialPort port = (SerialPort)pvPort;
            try
            {
                while (port.IsOpen)
                {
                    if (port.BytesToRead > 0)
                        ReceivedRawData(port.ReadExisting());
                    else
                        System.Threading.Thread.Sleep(10);
                }
            }
            catch
            {
            }
        }

        void _port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Every serial error is logged as fatal, but the port is left as it is.
            NetworkInterface.LogMessage("Communication error", PWMessageType.IOFatalException);
        }

        /// <summary>
        /// A failed write is only logged, so the caller cannot tell from this method whether the
        /// data went out. The byte and char overloads behave the same way.
        /// </summary>
        public override void SendRawData(string pvData)
        {
            try
            {
                _port.Write(pvData);
            }
            catch (Exception e)
            {
                NetworkInterface.LogMessage("Communication error: " + e.Message, PWMessageType.IOFatalException);
            }
        }

        public override void SendRawData(byte[] pvData)
        {
            try
            {
                _port.Write(pvData, 0, pvData.Length);
            }
            catch (Exception e)
            {
                NetworkInterface.LogMessage("Communication error: " + e.Message, PWMessageType.IOFatalException);
            }
        }

        public override void SendRawData(char[] pvData)
        {
            try
            {
                _port.Write(pvData, 0, pvData.Length);
            }
            catch (Exception e)
            {
                NetworkInterface.LogMessage("Communication error: " + e.Message, PWMessageType.IOFatalException);
            }

        }

        public override bool IsOpen()
        {
            // _port is null before the first Open and after Dispose.
            if (_port == null) return (false);
            else return (_port.IsOpen);
        }

        public override void DiscardInBuffer()
        {
            // Open must have been called first, or _port is null here.
            _port.DiscardInBuffer();
        }

        #endregion Implementation of IPWSerialInterface

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything; the order is close, dispose the port, clear
        /// it, dispose the base, then set the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    Close();
                    if (_port != null) _port.Dispose();
                    _port = null;
                    base.Dispose();
                    disposed = true;
                }
            }
        }

        #endregion IDisposable Members
    }
}
