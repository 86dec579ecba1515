/*
 * Exercises USBPort on its own. Reader discovery comes from port records in a file named by
 * WMI_SERIAL_PORTS_FILE. The tests also cover a single request and reply through ReaderStandIn,
 * and reply framing when a DataReceived handler sends the next command. PortError is checked on an
 * open failure and on a reply timeout. The pseudo-terminal tests start socat, so it must be
 * installed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using TWN4Library.Communication;
using Xunit;

namespace TWN4Library.Tests
{
    public class CommunicationTests
    {
        [Fact]
        public void GetUSBPortsListsOnlyReadersAndNullWhenNoneFits()
        {
            string file = Path.GetTempFileName();
            // GetUSBPorts reads its port records from the file named here: one record per line,
            // with port, name and device ID separated by tabs.
            Environment.SetEnvironmentVariable("WMI_SERIAL_PORTS_FILE", file);
            string reader = "COM3\tUSB Serial Device (COM3)\tUSB\\VID_09D8&PID_0420\\6&1A2B3C4D&0&1";
            string others = "COM4\tUSB Serial Port (COM4)\tUSB\\VID_0403&PID_6001\\A600\nCOM1\tCommunications Port (COM1)\tACPI\\PNP0501\\1";
            // The matching record is written last, so the test shows that every line is scanned
            // and the others are filtered out.
            File.WriteAllText(file, others + "\n" + reader);

            Device device = Assert.Single(USBPort.GetUSBPorts());
            Assert.Equal("COM3", device.Port);
            Assert.Equal("USB Serial Device (COM3)", device.Name);

            File.WriteAllText(file, others);
            // With no matching record the result is null, not an empty list.
            Assert.Null(USBPort.GetUSBPorts());
            File.Delete(file);
        }

        [Fact]
        public void RequestReachesReaderAndWholeReplyComesBackOnce()
        {
            using (var reader = new ReaderStandIn())
            {
                var replies = new List<string>();
                // The handler fills replies from the port's receive path, so the sleep below gives
                // the reply time to arrive.
                reader.Port.DataReceived += (sender, e) => replies.Add(e.Data);
                reader.Port.SendData("000405\r\n");
                Thread.Sleep(1000);
                // The whole reply arrives as one event that keeps its trailing "\r".
                Assert.Equal(new[] { "005265616465\r" }, replies);
                // Once the reply is in, the port is reported closed again.
                Assert.False(reader.Port.IsOpen);
            }
        }

        [Fact]
        public void ReplyToCommandSentFromHandlerKeepsItsFirstChunk()
        {
            // Two linked pseudo-terminals: the test answers as a reader whose reply comes in chunks.
            string dir = Directory.CreateTempSubdirectory().FullName;
            // socat links two raw pseudo-terminals: "a" is opened by the USBPort under test, and
            // "b" lets the test write reply bytes as the reader.
            var socat = Process.Start("socat", "pty,raw,echo=0,link=" + dir + "/a pty,raw,echo=0,link=" + dir + "/b");
            // Waits, with no time limit, until socat has created both links.
            while (!File.Exists(dir + "/a") || !File.Exists(dir + "/b"))
            {
                Thread.Sleep(50);
            }
            try
            {
                using (var device = new SerialPort(dir + "/b"))
                using (var port = new USBPort())
                using (var handled = new ManualResetEventSlim())
                {
                    device.Open();
                    var replies = new List<string>();
                    port.Connect(dir + "/a");
                    port.DataReceived += (sender, e) =>
                    {
                        replies.Add(e.Data);
                        if (replies.Count == 1)
                        {
                            // The next command's reply starts arriving before this handler returns.
                            port.SendData("000405\r\n");
                            // "0001" is the first chunk of the second reply. The sleep keeps the
                            // handler busy while that chunk is pending.
                            device.Write("0001");
                            Thread.Sleep(2000);
                            handled.Set();
                        }
                    };
                    port.SendData("000405\r\n");
                    // The first reply arrives whole in one write.
                    device.Write("00\r");
                    Assert.True(handled.Wait(5000));
                    // The rest of the second reply; the expected "000102\r" shows the early chunk
                    // joined to it instead of being lost.
                    device.Write("02\r");
                    Thread.Sleep(500);
                    Assert.Equal(new[] { "00\r", "000102\r" }, replies);
                }
            }
            finally
            {
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PortThatCannotOpenRaisesPortErrorOnce()
        {
            var port = new USBPort();
            var errors = new List<string>();
            port.PortError += (sender, e) => errors.Add(e.Message);
            // The path cannot be opened; exactly one PortError is expected across Connect and
            // SendData.
            port.Connect("/nonexistent/tty");
            port.SendData("000405\r\n");
            Thread.Sleep(500);
            Assert.Single(errors);
        }

        [Fact]
        public void ReplyTimeoutRaisesPortErrorOnce()
        {
            using (var reader = new ReaderStandIn())
            {
                var errors = new List<string>();
                reader.Port.PortError += (sender, e) => errors.Add(e.Message);
                // No line end, so the reader never answers.
                reader.Port.SendData("0004");
                // The 11-second sleep outlasts the reply timeout; the error must be raised once,
                // with the message "Timeout expired".
                Thread.Sleep(11000);
                Assert.Equal(new[] { "Timeout expired" }, errors);
            }
        }
    }
}
