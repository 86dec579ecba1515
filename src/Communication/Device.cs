/*
 * Holds the port identifier and display name of one found serial device.
 */
namespace TWN4Library.Communication
{
    public class Device
    {
        public string Port { get; set; }
        public string Name { get; set; }
    }
}
