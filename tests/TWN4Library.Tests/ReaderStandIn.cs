/*
 * Starts socat, which links a new pseudo-terminal path to a Reader.dll process run under dotnet
 * with the card string as its argument. It waits for the link to appear, then connects a USBPort
 * to it. Run sends one command through a Twn4_Transaction and blocks until that transaction's end
 * callback fires. Dispose closes the port, kills socat with its child process and deletes the
 * link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TWN4Library.Communication;
using TWN4Library.Twn4_Api_Lib;
using Xunit;

namespace TWN4Library.Tests
{
    /// <summary>
    /// The reader stand-in with one card, behind a pseudo-terminal that socat makes, and a USBPort
    /// connected to it.
    /// </summary>
    public sealed class ReaderStandIn : IDisposable
    {
        /// <summary>
        /// Tag type and ID, separated by a space.
        /// </summary>
        public const string DESFIRE = "80 04A1B2C3D4E5F6";
        private readonly Process socat;

        public ReaderStandIn(string card = DESFIRE)
        {
            // The GUID gives each instance its own link path.
            this.PortName = Path.Combine(Path.GetTempPath(), "twn4-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("socat") { UseShellExecute = false };
            start.ArgumentList.Add("pty,raw,echo=0,link=" + this.PortName);
            start.ArgumentList.Add("EXEC:dotnet " + Path.Combine(AppContext.BaseDirectory, "Reader.dll") + " " + card);
            this.socat = Process.Start(start);
            // Polls up to 100 times at 50 ms intervals, about 5 seconds, for socat to create the
            // link.
            for (int i = 0; i < 100 && !File.Exists(this.PortName); i++)
            {
                Thread.Sleep(50);
            }
            this.Port = new USBPort();
            this.Port.Connect(this.PortName);
        }

        public string PortName { get; private set; }

        public USBPort Port { get; private set; }

        /// <summary>
        /// Runs one transaction and gives back the data it ended with.
        /// </summary>
        public Twn4_Data Run(object[] func, int tryCount = 0)
        {
            // TrySetResult is used so that a second end callback would not throw.
            var done = new TaskCompletionSource<Twn4_Data>();
            new Twn4_Transaction(this.Port, func, null, (data, error) => done.TrySetResult(data), tryCount).Start();
            // Waits up to 10 seconds, failing with "no reply". Null data from a port error is
            // returned unchanged.
            Assert.True(done.Task.Wait(10000), "no reply");
            return done.Task.Result;
        }

        public void Dispose()
        {
            this.Port.Dispose();
            // Kill(true) ends the whole process tree, including the reader process socat started.
            this.socat.Kill(true);
            this.socat.WaitForExit();
            File.Delete(this.PortName);
        }
    }
}
