/*
 * Declares the port connection that transactions use: open a named port, send text, and get
 * replies or port failures through events that are attached while a transaction waits.
 */
using System;

namespace TWN4Library.Communication
{
    public delegate void DataReceivedHandler(object sender, DataArgs e);

    /// <summary>
    /// Communication interface for TWN4
    /// </summary>
    public interface ICommunication: IDisposable
    {
        event EventHandler<MessageArgs> PortError;

        event DataReceivedHandler DataReceived;

        void SendData(string data);

        void Disconnect();

        bool IsOpen { get; }

        void Connect(string portName);
    }
}
