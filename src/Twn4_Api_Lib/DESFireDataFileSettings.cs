/*
 * Holds a DESFire data file's size, either read from reply text or given as a number, and turns it
 * back into the hex text form.
 */
using System;

namespace TWN4Library.Twn4_Api_Lib
{
    public class DESFireDataFileSettings
    {
        private string data;

        public DESFireDataFileSettings(string data)
        {
            this.data = data;
            // Reads the size from the first four decoded bytes in machine byte order.
            this.FileSize = BitConverter.ToUInt32(data.EncodeStringByteToList().ToArray(),0);
        }

        public DESFireDataFileSettings(uint fileSize)
        {
            this.data = null;
            this.FileSize = fileSize;
        }

        public uint FileSize { get; private set; }

        public override string ToString()
        {
            if (this.data != null)
            {
                return this.data;
            }
            else
            {
                byte[] bytes = BitConverter.GetBytes(this.FileSize);
                // Example on a little-endian machine: size 256 gives "00010000" followed by 24
                // zero characters.
                return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3]) + "000000000000000000000000";
            }
        }
    }
}
