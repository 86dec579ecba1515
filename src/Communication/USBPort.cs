/*
 * Sends text commands to a reader over a serial port and gathers the reply until it ends with a
 * carriage return, then hands the whole reply to DataReceived. Connect only records the port name.
 * SendData opens the port on demand, attaches the receive handler, starts a five-second reply
 * timer and writes the command. Each complete reply closes the port again, so the next command
 * reopens it and gets a fresh timeout. A timeout, or an exception while opening, receiving or
 * closing, goes through the private Disconnect, which resets the buffer, timer and port and raises
 * PortError with the message.
 */
using System;
using System.Timers;
using System.Management;
using System.IO.Ports;
using System.Collections.Generic;

namespace TWN4Library.Communication
{
    public class USBPort : ICommunication, IDisposable
    {
        /// <summary>
        /// Compared with the eight characters at fixed positions of each port's PNPDeviceID in
        /// GetUSBPorts.
        /// </summary>
        private const string VID = "VID_09D8";
        private const string PID = "PID_0420";
        /// <summary>
        /// Milliseconds, since System.Timers.Timer counts in milliseconds, so a reply has five
        /// seconds to complete.
        /// </summary>
        private const double INTERVAL = 5000;

        /// <summary>
        /// Collects the chunks of the current reply; appending to null yields just the chunk, so a
        /// null buffer acts as empty.
        /// </summary>
        private string buffer;
        private SerialPort port;
        private Timer timer;

        public event EventHandler<MessageArgs> PortError;
        public event DataReceivedHandler DataReceived;

        /// <summary>
        /// Sets 115200 baud, 8 data bits, no parity and one stop bit; the port name comes later
        /// from Connect.
        /// </summary>
        public USBPort()
        {
            this.timer = new Timer(INTERVAL);
            this.timer.Elapsed += new ElapsedEventHandler(OnElapsed);

            this.port = new SerialPort();
            this.port.BaudRate = 115200;
            this.port.DataBits = 8;
            this.port.Parity = Parity.None;
            this.port.StopBits = StopBits.One;
        }

        /// <summary>
        /// Queries WMI's Win32_SerialPort class and keeps ports whose PNPDeviceID carries the fixed
        /// VID and PID; returns null rather than an empty list when nothing matches.
        /// </summary>
        public static IEnumerable<Device> GetUSBPorts()
        {
            List<Device> ports = new List<Device>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"Select * From Win32_SerialPort"))
            {
                ManagementObjectCollection collection = searcher.Get();

                foreach (ManagementBaseObject device in collection)
                {
                    Device data = new Device();
                    data.Name = (string)device.GetPropertyValue("Name");
                    data.Port = (string)device.GetPropertyValue("DeviceID");

                    string info = (string)device.GetPropertyValue("PNPDeviceID");
                    // Assumes an id shaped like USB\VID_09D8&PID_0420\...: Substring(4, 8) takes
                    // characters 4 to 11 and Substring(13, 8) characters 13 to 20. An id that
                    // contains VID but is shorter than 21 characters throws out of this method.
                    if (info.Contains("VID"))
                    {
                        string vid = info.Substring(4, 8);
                        string pid = info.Substring(13, 8);

                        if (VID == vid && PID == pid)
                        {
                            ports.Add(data);
                        }
                    }
                }

                collection.Dispose();
                return ports.Count > 0 ? ports : null;
            }
        }

        /// <summary>
        /// Fires when no full reply arrived within INTERVAL; Disconnect stops the timer, so it does
        /// not fire again.
        /// </summary>
        private void OnElapsed(object sender, ElapsedEventArgs e)
        {
            Disconnect("Timeout expired");
        }

        /// <summary>
        /// Only sets the name; the port opens on the next SendData. SerialPort refuses a new
        /// PortName while open, so call this while the port is closed.
        /// </summary>
        public void Connect(string portName)
        {
            this.port.PortName = portName;
        }
        /// <summary>
        /// Runs on SerialPort's event thread for each chunk; the reply counts as complete only once
        /// the collected text ends with "\r", so partial chunks keep the timer running.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                this.buffer += port.ReadExisting();

                if (this.buffer.EndsWith("\r"))
                {
                    // Closing first stops the timer and detaches this handler, so a handler that
                    // calls SendData reopens the port, reattaches and restarts the timeout.
                    this.Close();
                    DataArgs reply = new DataArgs(this.buffer);
                    // Cleared before the handler, so the reply to a command that the handler sends
                    // is kept from its first chunk.
                    this.buffer = null;
                    if (this.DataReceived != null)
                    {
                        this.DataReceived(this, reply);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Disconnect(ex.Message);
            }
        }

        /// <summary>
        /// Clearing here drops any partial reply left from an earlier command. If Open failed,
        /// PortError has already been raised and nothing is written.
        /// </summary>
        public void SendData(string data)
        {
            this.buffer = null;
            this.Open();

            if (this.port.IsOpen)
            {
                // Write sits outside any try, so its exceptions reach the caller rather than
                // PortError.
                this.port.Write(data);
            }
        }

        /// <summary>
        /// Subscribes only when the port is closed, which keeps OnDataReceived from being attached
        /// twice.
        /// </summary>
        private void Open()
        {
            try
            {
                if (!port.IsOpen)
                {
                    this.port.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
                    this.port.Open();
                    // Starts the reply timeout; it is stopped when a full reply arrives, the port
                    // is closed or the port is dropped with an error, a timeout included.
                    this.timer.Start();
                }
            }
            catch (Exception ex)
            {
                this.Disconnect(ex.Message);
            }

        }

        /// <summary>
        /// Normal end of an exchange; a new delegate for the same method and target compares equal,
        /// so the -= removes the earlier subscription.
        /// </summary>
        private void Close()
        {
            try
            {
                if (port.IsOpen)
                {
                    this.port.DataReceived -= new SerialDataReceivedEventHandler(OnDataReceived);
                    this.TimerStop();

                    this.port.BaseStream.Flush();
                    this.port.Close();
                }
            }
            catch (Exception ex)
            {
                this.Disconnect(ex.Message);
            }

        }

        /// <summary>
        /// Error path: clean-up exceptions are swallowed so that PortError is still raised with the
        /// original message.
        /// </summary>
        private void Disconnect(string message)
        {
            try
            {
                this.TimerStop();
                this.port.DataReceived -= new SerialDataReceivedEventHandler(OnDataReceived);
                this.buffer = null;
                if (this.port.IsOpen)
                {
                    this.port.Close();
                }
            }
            catch (Exception)
            {

            }

            if (this.PortError != null)
            {
                this.PortError(this, new MessageArgs(message));
            }
        }

        private void TimerStop()
        {

            this.timer.Stop();
            this.timer.Interval = INTERVAL;
        }

        public bool IsOpen
        {
            get { return this.port.IsOpen; }
        }

        /// <summary>
        /// Frees the timer and port without raising PortError or DataReceived.
        /// </summary>
        public void Dispose()
        {
            this.timer.Dispose();
            this.port.Dispose();
        }

        /// <summary>
        /// Unlike the private overload, it closes quietly and raises no PortError.
        /// </summary>
        public void Disconnect()
        {
            this.Close();
        }
    }
}
