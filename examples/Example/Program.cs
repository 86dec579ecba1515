/*
 * Finds the first reader reported by the USB port scan, connects a USBPort to it and queues four
 * transactions on a Twn4_Sequence that stops on its first error. That sequence's completion
 * callback looks at the last transaction, a DESFire GetVersion. Only when that succeeded does it
 * build and start a second sequence, which creates application 0x000001, selects it, creates data
 * file 1 sized to the text, writes the text at offset 0 and reads it back. Both sequences report
 * each step through Progress. Every ending path sets the shared finished event, which Main waits
 * on for up to 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using TWN4Library.Communication;
using TWN4Library.Twn4_Api_Lib;

namespace TWN4Library.Example
{
    /// <summary>
    /// Finds the reader, reads its version, searches for the card and beeps; on a DESFire card it
    /// creates an application and a data file, writes the text given on the command line and reads
    /// it back.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The same crypto environment is passed to every DESFire call in both sequences.
        /// </summary>
        private const Twn4_Desfire_CryptoEnv ENV = Twn4_Desfire_CryptoEnv.CRYPTO_ENV0;
        private const Twn4_Desfire_CommSet PLAIN = Twn4_Desfire_CommSet.PLAIN;
        /// <summary>
        /// Set either by the first sequence's callback when the card gave no DESFire answer, or by
        /// the second sequence's callback when its steps end; Main blocks on it.
        /// </summary>
        private static readonly ManualResetEvent finished = new ManualResetEvent(false);

        public static int Main(string[] args)
        {
            // The byte length of this text also sets the data file size and the read length
            // further down.
            byte[] text = Encoding.ASCII.GetBytes(args.Length > 0 ? args[0] : "Hello, card");
            IEnumerable<Device> readers = USBPort.GetUSBPorts();
            // GetUSBPorts gives null rather than an empty sequence when no record matches a
            // reader, as CommunicationTests checks.
            if (readers == null)
            {
                Console.WriteLine("No reader found");
                return 1;
            }
            Device reader = readers.First();
            Console.WriteLine("Found {0} on {1}", reader.Name, reader.Port);

            using (USBPort port = new USBPort())
            {
                // The handler is attached before Connect and before any data is sent, so port
                // errors from the later steps reach the console.
                port.PortError += (sender, e) => Console.WriteLine("Port error: {0}", e.Message);
                port.Connect(reader.Port);

                // The first argument true makes the sequence stop at the first failing
                // transaction. The callback receives the transactions, an error flag and whether
                // any transaction failed.
                Twn4_Sequence sequence = new Twn4_Sequence(true, (transactions, error, someTransactionError) =>
                {
                    // A card that answers DESFire GetVersion is a DESFire card.
                    if (error || transactions.Last().ResultData?.Success != true)
                    {
                        finished.Set();
                        return;
                    }
                    // This sequence is built inside the callback, so it starts only after the
                    // first sequence has ended with a DESFire answer.
                    Twn4_Sequence desfire = new Twn4_Sequence(true, (done, desfireError, someError) =>
                    {
                        Console.WriteLine(someError ? "DESFire steps failed" : "DESFire steps done");
                        finished.Set();
                    }, Progress);
                    var keySettings = new DESFireMasterKeySettings(new DESFireKeySettings(true, true, true, true, 0x00), 1, Twn4_Desfire_KeyType.TYPE_AES);
                    // The file size equals the text length, so the write at offset 0 fills the
                    // file exactly and the read below returns all of it.
                    var fileSettings = new DESFireFileSettings(Twn4_Desfire_FileType.STD_DATA_FILE, PLAIN, 0xEEEE, new DESFireDataFileSettings((uint)text.Length));
                    // File creation and data access act on the selected application, so
                    // SelectApplication has to run between CreateApplication and CreateDataFile.
                    desfire.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.CreateApplication(ENV, 0x000001, keySettings), "Creating application"));
                    desfire.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.SelectApplication(ENV, 0x000001), "Selecting application"));
                    desfire.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.CreateDataFile(ENV, 1, fileSettings), "Creating data file"));
                    desfire.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.WriteData(ENV, 1, 0, text, PLAIN), "Writing text"));
                    desfire.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.ReadData(ENV, 1, 0, (byte)text.Length, PLAIN), "Reading text",
                        (data, readError) => Console.WriteLine("Text read back: {0}", data != null && data.Success ? Encoding.ASCII.GetString(data.Value) : "none")));
                    desfire.Start();
                }, Progress);

                sequence.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.GetVersionString(64), "Reading version",
                    (data, error) => Console.WriteLine("Version: {0}", error ? "none" : data.SYSGetVersionStringReturnType.Version)));
                // The trailing 2 is the try count: on an empty field the reader is asked three
                // times before this callback sees the failure, as TransactionTests shows.
                sequence.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.SearchTag(10), "Searching card",
                    (data, error) => Console.WriteLine(data != null && data.Success ? "Card: tag type " + data.TagType + ", ID " + data.ID : "No card"), 2));
                sequence.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.Beep(50, Twn4_Periph_Beep_Frequency.BEEP_FREQUENCY_HIGH, 100, 0), "Beeping"));
                // This transaction must stay last, because the completion callback inspects
                // transactions.Last() to decide whether the DESFire steps run.
                sequence.Add(new Twn4_Transaction(port, Twn4_FunctionFormater.GetVersion(ENV), "Asking for DESFire"));
                sequence.Start();

                // Returns 1 if neither callback set finished within 60 seconds; the port is
                // disposed only after this wait.
                return finished.WaitOne(60000) ? 0 : 1;
            }
        }

        /// <summary>
        /// doneCount counts from 1 and is reported before the step runs, so the first line prints
        /// as "[1/4] Reading version".
        /// </summary>
        private static void Progress(string busyString, int maxCount, int doneCount)
        {
            Console.WriteLine("[{0}/{1}] {2}", doneCount, maxCount, busyString);
        }
    }
}
