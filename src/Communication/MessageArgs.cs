/*
 * Event arguments holding one text message, assigned only in the constructor; null is stored
 * unchanged.
 */
using System;

namespace TWN4Library.Communication
{
    public class MessageArgs : EventArgs 
    {
        public string Message { get; private set; }
        public MessageArgs(string message)
        {
            this.Message = message;
        }
    }
}
