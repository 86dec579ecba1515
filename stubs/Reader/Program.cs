// Stand-in for the USB card reader, with one card in its field; not a card and no cryptography.
// It reads requests from standard input, one line of hex each, and writes each reply as hex ending
// in a carriage return, so that socat can put it behind a pseudo-terminal:
//     socat pty,raw,echo=0,link=<port> EXEC:"dotnet Reader.dll <tag type> <ID> [<PAC bit count> <PAC>]"
// Tag type, ID and PAC are hex; with no card given the field is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TWN4Library.Stubs
{
    /// <summary>
    /// Reads a request's parameters in order, ushort and uint low byte first.
    /// </summary>
    internal class Request
    {
        private readonly byte[] bytes;
        private int position;

        public Request(string line)
        {
            this.bytes = Convert.FromHexString(line);
            this.Code = this.UShort();
        }

        public ushort Code { get; private set; }

        public byte Byte()
        {
            return this.bytes[this.position++];
        }

        public byte[] Bytes(int count)
        {
            if (this.position + count > this.bytes.Length)
            {
                throw new FormatException("Request too short");
            }
            byte[] part = this.bytes.Skip(this.position).Take(count).ToArray();
            this.position += count;
            return part;
        }

        public byte[] Rest(int keep = 0)
        {
            return this.Bytes(this.bytes.Length - this.position - keep);
        }

        public ushort UShort()
        {
            return BitConverter.ToUInt16(this.Bytes(2), 0);
        }

        public uint UInt()
        {
            return BitConverter.ToUInt32(this.Bytes(4), 0);
        }
    }

    /// <summary>
    /// A DESFire file: its settings as sent, its data bytes or its value with pending changes.
    /// </summary>
    internal class DesfireFile
    {
        public byte Type;
        public byte CommSet;
        public ushort AccessRights;
        public byte[] Settings;
        public byte[] Data;
        public long Value;
        public long Pending;

        public int Limit(int index)
        {
            return BitConverter.ToInt32(this.Settings, index * 4);
        }
    }

    /// <summary>
    /// A DESFire application (AID 0 is the card level): key settings as sent, keys and files.
    /// </summary>
    internal class Application
    {
        public byte[] KeySettings;
        public List<byte[]> Keys = new List<byte[]>();
        public List<byte> KeyVersions = new List<byte>();
        public SortedDictionary<byte, DesfireFile> Files = new SortedDictionary<byte, DesfireFile>();

        public Application(byte[] keySettings)
        {
            this.KeySettings = keySettings;
            // Key settings: settings byte, number of keys and key type, four bytes each. Key type 1
            // (3K3DES) has 24-byte keys, the others 16.
            int keyLength = BitConverter.ToUInt32(keySettings, 5) == 1 ? 24 : 16;
            for (uint i = 0; i < BitConverter.ToUInt32(keySettings, 1); i++)
            {
                this.Keys.Add(new byte[keyLength]);
                this.KeyVersions.Add(0);
            }
        }
    }

    /// <summary>
    /// The reader's state and the card in its field; each request is answered from them.
    /// </summary>
    internal class Reader
    {
        private const string TRUE = "0001";
        private const string FALSE = "0000";
        private const int CARD_MEMORY = 8192;

        private readonly byte tagType;
        private readonly byte[] id;
        private readonly byte pacBitCount;
        private readonly byte[] pac;
        private readonly Random random = new Random();
        private readonly SortedDictionary<uint, Application> applications = new SortedDictionary<uint, Application>();
        private uint selected;
        private uint tagTypesLF;
        private uint tagTypesHF;
        private bool formatDisabled;
        private bool randomID;

        public Reader(string[] args)
        {
            if (args.Length >= 2)
            {
                this.tagType = Convert.ToByte(args[0], 16);
                this.id = Convert.FromHexString(args[1]);
            }
            if (args.Length >= 4)
            {
                this.pacBitCount = byte.Parse(args[2]);
                this.pac = Convert.FromHexString(args[3]);
            }
            this.Format();
        }

        private static string Hex(params byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }

        private static string Hex(uint value)
        {
            return Hex(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// A count byte, then the bytes.
        /// </summary>
        private static string Counted(IEnumerable<byte> bytes)
        {
            return List(bytes, b => Hex(b));
        }

        private static string Answer(bool success)
        {
            return success ? TRUE : FALSE;
        }

        private void Format()
        {
            this.applications.Clear();
            this.applications[0] = new Application(Convert.FromHexString("0F0100000000000000"));
            this.selected = 0;
        }

        private byte[] UID()
        {
            return this.randomID ? Enumerable.Range(0, 4).Select(i => (byte)this.random.Next(256)).ToArray() : this.id;
        }

        /// <summary>
        /// The card's answer to an APDU: the UID for a get-data header, else no data; then SW1 SW2.
        /// </summary>
        private byte[] APDU(byte[] header)
        {
            bool getUID = header.Take(4).SequenceEqual(new byte[] { 0xFF, 0xCA, 0x00, 0x00 });
            return getUID ? this.id.Concat(new byte[] { 0x90, 0x00 }).ToArray() : new byte[] { 0x6D, 0x00 };
        }

        public string Reply(string line)
        {
            Request request = new Request(line);
            switch (request.Code)
            {
                case 0x0400: // GetVersionString
                    return "00" + Hex(Encoding.ASCII.GetBytes("Reader stand-in 1.00").Take(request.Byte()).ToArray());
                case 0x0900: // SetParameters
                    return Answer(request.Byte() == request.Rest().Length);
                case 0x0004: // GPIOConfigureOutputs
                case 0x0204: // GPIOSetBits
                case 0x0304: // GPIOClearBits
                case 0x0704: // Beep
                    return "00";
                case 0x0205: // SetTagTypes
                    this.tagTypesLF = request.UInt();
                    this.tagTypesHF = request.UInt();
                    return "00";
                case 0x0305: // GetTagTypes
                    return TRUE + Hex(this.tagTypesLF) + Hex(this.tagTypesHF);
            }
            if (this.id == null)
            {
                return (request.Code & 0xFF) == 0x0F || request.Code == 0x0005 || request.Code == 0x0011 || request.Code == 0x0312 ? FALSE : "01";
            }
            switch (request.Code)
            {
                case 0x0005: // SearchTag
                    byte[] uid = this.UID();
                    return TRUE + Hex(this.tagType, (byte)(uid.Length * 8)) + Counted(uid.Take(request.Byte()));
                case 0x0011: // GetPACBits
                    return this.pac == null ? FALSE : TRUE + Hex(this.pacBitCount) + Counted(this.pac.Take(request.Byte()));
                case 0x0312: // TDX
                    byte[] tx = request.Bytes(request.Byte());
                    return TRUE + Counted(this.APDU(tx).Take(request.Byte()));
                case 0x510F: // ExchangeAPDU: channel, header, data, then the 2-byte maxRXByteCnt
                    request.Byte();
                    byte[] header = request.Bytes(4);
                    request.Rest(2);
                    byte[] response = this.APDU(header);
                    return TRUE + Hex(response.Take(Math.Min(response.Length - 2, request.UShort())).ToArray()) + Hex(response[^1], response[^2]);
            }
            if ((request.Code & 0xFF) != 0x0F)
            {
                return "01";
            }
            request.Byte(); // crypto environment
            return this.Desfire(request);
        }

        /// <summary>
        /// A count byte, then each item.
        /// </summary>
        private static string List<T>(IEnumerable<T> items, Func<T, string> hex)
        {
            return Hex((byte)items.Count()) + string.Concat(items.Select(hex));
        }

        /// <summary>
        /// Books a credit or debit as pending, when the value stays within the file's limits.
        /// </summary>
        private static bool Change(DesfireFile file, long amount)
        {
            long value = file.Value + file.Pending + amount;
            if (file.Data != null || value < file.Limit(0) || value > file.Limit(1))
            {
                return false;
            }
            file.Pending += amount;
            return true;
        }

        private string Desfire(Request request)
        {
            Application application = this.applications[this.selected];
            DesfireFile file;
            switch (request.Code >> 8)
            {
                case 0x00: // GetApplicationIDs
                    return TRUE + List(this.applications.Keys.Where(a => a != 0).Take(request.Byte()), Hex);
                case 0x01: // CreateApplication
                    uint aid = request.UInt();
                    return Answer(this.applications.TryAdd(aid, new Application(request.Bytes(9))));
                case 0x02: // DeleteApplication
                    aid = request.UInt();
                    if (aid == this.selected)
                    {
                        this.selected = 0;
                    }
                    return Answer(aid != 0 && this.applications.Remove(aid));
                case 0x03: // SelectApplication
                    aid = request.UInt();
                    if (!this.applications.ContainsKey(aid))
                    {
                        return FALSE;
                    }
                    this.selected = aid;
                    return TRUE;
                case 0x04: // Authenticate
                    byte keyNo = request.Byte();
                    byte[] key = request.Bytes(request.Byte());
                    return Answer(keyNo < application.Keys.Count && application.Keys[keyNo].SequenceEqual(key));
                case 0x05: // GetKeySettings
                    return TRUE + Hex(application.KeySettings);
                case 0x06: // GetFileIDs
                    return TRUE + List(application.Files.Keys.Take(request.Byte()), b => Hex(b));
                case 0x0E: // FreeMem
                    int used = this.applications.Values.SelectMany(a => a.Files.Values).Sum(f => f.Data == null ? 32 : (f.Data.Length + 31) / 32 * 32);
                    return TRUE + Hex((uint)(CARD_MEMORY - used));
                case 0x0F: // FormatCard
                    if (this.formatDisabled)
                    {
                        return FALSE;
                    }
                    this.Format();
                    return TRUE;
                case 0x10: // CreateDataFile
                case 0x11: // CreateValueFile
                    byte fileNo = request.Byte();
                    file = new DesfireFile { Type = request.Byte(), CommSet = request.Byte(), AccessRights = request.UShort(), Settings = request.Bytes(16) };
                    if (request.Code == 0x100F)
                    {
                        file.Data = new byte[BitConverter.ToUInt32(file.Settings, 0)];
                    }
                    return Answer(application.Files.TryAdd(fileNo, file));
                case 0x12: // GetVersion: hardware and software version, then the UID in 10 bytes
                    byte[] version = Convert.FromHexString("0401010100180504010101041805");
                    return TRUE + Hex(version.Concat(this.id).Concat(new byte[34]).Take(34).ToArray());
                case 0x14: // CommitTransaction
                case 0x15: // AbortTransaction
                    foreach (DesfireFile valueFile in application.Files.Values)
                    {
                        valueFile.Value += request.Code == 0x140F ? valueFile.Pending : 0;
                        valueFile.Pending = 0;
                    }
                    return TRUE;
                case 0x16: // GetCardUID
                    return TRUE + Counted(this.id.Take(request.Byte()));
                case 0x17: // GetKeyVersion
                    keyNo = request.Byte();
                    return keyNo < application.KeyVersions.Count ? TRUE + Hex(application.KeyVersions[keyNo]) : FALSE;
                case 0x18: // ChangeKeySettings
                    application.KeySettings = request.Bytes(9);
                    return TRUE;
                case 0x19: // ChangeKey: key number, old key, new key, key version, key settings
                    keyNo = request.Byte();
                    key = request.Bytes(request.Byte());
                    if (keyNo >= application.Keys.Count || !application.Keys[keyNo].SequenceEqual(key))
                    {
                        return FALSE;
                    }
                    application.Keys[keyNo] = request.Bytes(request.Byte());
                    application.KeyVersions[keyNo] = request.Byte();
                    return TRUE;
                case 0x1B: // DisableFormatCard
                    this.formatDisabled = true;
                    return TRUE;
                case 0x1C: // EnableRandomID
                    this.randomID = true;
                    return TRUE;
                case 0x1D: // SetDefaultKey
                case 0x1E: // SetATS
                    return Answer(request.Rest().Length > 0);
            }
            // The commands left name a file of the selected application.
            byte number = request.Byte();
            if (!application.Files.TryGetValue(number, out file))
            {
                return FALSE;
            }
            switch (request.Code >> 8)
            {
                case 0x07: // GetFileSettings
                    return TRUE + Hex(file.Type, file.CommSet) + Hex(BitConverter.GetBytes(file.AccessRights)) + Hex(file.Settings);
                case 0x08: // ReadData
                case 0x09: // WriteData
                    int offset = request.UShort();
                    int length = request.Byte();
                    if (file.Data == null || offset + length > file.Data.Length)
                    {
                        return FALSE;
                    }
                    if (request.Code == 0x080F)
                    {
                        return TRUE + Counted(file.Data.Skip(offset).Take(length));
                    }
                    request.Bytes(length).CopyTo(file.Data, offset);
                    return TRUE;
                case 0x0A: // GetValue
                    return file.Data == null ? TRUE + Hex((uint)file.Value) : FALSE;
                case 0x0B: // Credit
                    return Answer(Change(file, request.UInt()));
                case 0x0C: // Debit
                    return Answer(Change(file, -(long)request.UInt()));
                case 0x0D: // LimitedCredit
                    uint amount = request.UInt();
                    return Answer(file.Limit(3) != 0 && amount <= file.Limit(2) && Change(file, amount));
                case 0x13: // DeleteFile
                    return Answer(application.Files.Remove(number));
                case 0x1A: // ChangeFileSettings: new comm set, old and new access rights
                    file.CommSet = request.Byte();
                    request.UShort();
                    file.AccessRights = request.UShort();
                    return TRUE;
            }
            return "01";
        }
    }

    internal static class Program
    {
        public static void Main(string[] args)
        {
            Reader reader = new Reader(args);
            StreamReader input = new StreamReader(Console.OpenStandardInput(), Encoding.ASCII);
            Stream output = Console.OpenStandardOutput();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string reply;
                try
                {
                    reply = reader.Reply(line.Trim());
                }
                catch (Exception)
                {
                    reply = "01";
                }
                byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r");
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }
    }
}
