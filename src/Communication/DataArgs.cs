/*
 * Carries one complete reply string from the serial port to DataReceived handlers.
 */
using System;

namespace TWN4Library.Communication
{
    public class DataArgs : EventArgs
    {
        public string Data { get; private set; }

        public DataArgs(string data)
        {
            this.Data = data;
        }
    }
}
