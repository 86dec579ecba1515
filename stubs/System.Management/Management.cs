// Stand-in for Windows' WMI (System.Management), which does not exist off Windows.
// It holds only what USBPort.GetUSBPorts calls. A query for Win32_SerialPort is answered from the
// plain text file that the environment variable WMI_SERIAL_PORTS_FILE names: one port a line,
// DeviceID, Name and PNPDeviceID separated by tabs. No file, no ports.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// One object of a query's answer, with its properties by name.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return this.properties[propertyName];
        }
    }

    /// <summary>
    /// The objects a query found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return this.objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs a WMI query; only Win32_SerialPort is known.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            this.query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            string path = Environment.GetEnvironmentVariable("WMI_SERIAL_PORTS_FILE");
            if (this.query.Contains("Win32_SerialPort", StringComparison.OrdinalIgnoreCase) && File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
                {
                    string[] fields = line.Split('\t');
                    objects.Add(new ManagementBaseObject(new Dictionary<string, object>
                    {
                        { "DeviceID", fields[0] },
                        { "Name", fields[1] },
                        { "PNPDeviceID", fields[2] },
                    }));
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }
}
