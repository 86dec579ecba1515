using System;
using System.Text;

namespace TWN4Library.Twn4_Api_Lib
{
    /// <summary>
    /// Value object for container for creating DESFIRE application. Used in DESFireMasterKeySettings. <see cref="TWN4Library.Twn4_Api_Lib.Twn4_Api_DESFIRE.API_DESFIRE_GetKeySettings"/>
    /// </summary>
    public class DESFireKeySettings
    {
        private string data;
        /// <summary>
        /// Create new instance.
        /// </summary>
        /// <param name="allowChangeMasterKey">When set to true Master key can be chenged otherwise  Master key is unchangeble and can not be authenticated with any authentication command.</param>
        /// <param name="freeDirectoryList">When set to true application directory is readable</param>
        /// <param name="freeCreateDelete">When set to true create and delete is free</param>
        /// <param name="configurationChangeable">When set to false appliction configuration can not be changed</param>
        /// <param name="changeKeyAccessRights">If this value is different of 0x0F (all bits are set to 1) this value indicates which key (e.g. 0x0F  →  key  0  →  first key) must be authenticated before granting access to write commands.</param>
        public DESFireKeySettings(bool allowChangeMasterKey, bool freeDirectoryList, bool freeCreateDelete, bool configurationChangeable, byte changeKeyAccessRights)
        {
            this.data                   = null;
            this.AllowChangeMasterKey   = allowChangeMasterKey;
            this.FreeDirectoryList      = freeDirectoryList;
            this.FreeCreateDelete       = freeCreateDelete;
            this.ConfigurationChangeable = configurationChangeable;
            this.ChangeKeyAccessRights  = changeKeyAccessRights;
        }

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Key setting from module.</param>
        public DESFireKeySettings(string data)
        {
            // Parses two hex characters. When the object is built this way, ToString returns this
            // string unchanged.
            this.data               = data;
            byte ks                 = data.EncodeStringByte();
            // Bits 0 up to 3 map to the four flags, as ToString writes them. Bits 7..4 are the key
            // number, so 0xE9 gives ChangeKeyAccessRights 0x0E.
            this.AllowChangeMasterKey   = (ks & 0x01) == 0x01;
            this.FreeDirectoryList      = (ks & 0x02) == 0x02;
            this.FreeCreateDelete       = (ks & 0x04) == 0x04;
            this.ConfigurationChangeable = (ks & 0x08) == 0x08;
            this.ChangeKeyAccessRights  = (byte)(ks >> 4);
        }

        /// <summary>
        /// When set to true Master key can be chenged otherwise  Master key is unchangeble and can not be authenticated with any authentication command.
        /// </summary>
        public bool AllowChangeMasterKey
        {
            get;
            private set;
        }

        /// <summary>
        /// When set to true application directory is readable
        /// </summary>
        public bool FreeDirectoryList
        {
            get;
            private set;
        }

        /// <summary>
        /// When set to true create and delete is free
        /// </summary>
        public bool FreeCreateDelete
        {
            get;
            private set;
        }

        /// <summary>
        /// When set to false appliction configuration can not be changed
        /// </summary>
        public bool ConfigurationChangeable
        {
            get;
            private set;
        }

        /// <summary>
        /// If this value is different of 0x0F (all bits are set to 1) this value indicates which key (e.g. 0x0F  →  key  0  →  first key) must be authenticated before granting access to write commands.
        /// </summary>
        public byte ChangeKeyAccessRights
        {
            get;
            private set;
        }

        /// <summary>
        /// Convert to string type
        /// </summary>
        /// <returns>Key setting string used in API Desfire commands</returns>
        public override string ToString()
        {
            if(data != null)
            {
                return data;
            }
            // AllowChangeMasterKey goes to bit 0 and ConfigurationChangeable to bit 3. The low
            // nibble of ChangeKeyAccessRights goes to bits 7..4.
            byte ks = Convert.ToByte(AllowChangeMasterKey);
            ks |= (byte)(Convert.ToByte(FreeDirectoryList) << 0x01);
            ks |= (byte)(Convert.ToByte(FreeCreateDelete) << 0x02);
            ks |= (byte)(Convert.ToByte(ConfigurationChangeable) << 0x03);
            ks |= (byte)((ChangeKeyAccessRights & 0x0F) << 0x04);
            return string.Format("{0:X2}", ks);
        }
    }

    /// <summary>
    /// Value object for creating DESFIRE application. <see cref="TWN4Library.Twn4_Api_Lib.Twn4_Api_DESFIRE.API_DESFIRE_CreateApplication"/>
    /// </summary>
    public class DESFireMasterKeySettings
    {
        string data;

        /// <summary>
        /// Create new instance
        /// </summary>
        /// <param name="keySetting">Key settings value object <see cref="DESFireKeySettings"/></param>
        /// <param name="numberOfKeys">Number of masterKey</param>
        /// <param name="keyType">Key Type</param>
        public DESFireMasterKeySettings(DESFireKeySettings keySetting, uint numberOfKeys, Twn4_Desfire_KeyType keyType)
        {
            this.data = null;
            this.KeySetting = keySetting;
            this.NumberOfKeys = numberOfKeys;
            this.KeyType = keyType;
        }

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public DESFireMasterKeySettings(string data)
        {
            // Reply layout: the first 4 characters are skipped, the key settings are at 4..5, the
            // count is at 6..13 and the type at 14..21. At least 22 characters are required, or
            // Substring throws.
            this.data = data;
            this.KeySetting     = new DESFireKeySettings(data.Substring(4, 2));
            // Both four-byte numbers are read least significant byte first on little-endian hosts,
            // so "03000000" gives 3.
            this.NumberOfKeys   = BitConverter.ToUInt32(data.Substring(6, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.KeyType        = (Twn4_Desfire_KeyType)BitConverter.ToUInt32(data.Substring(14, 4 * 2).EncodeStringByteToList().ToArray(), 0);
        }

        /// <summary>
        /// Key settings value object <see cref="DESFireKeySettings"/>
        /// </summary>
        public DESFireKeySettings KeySetting
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Number of masterkey
        /// </summary>
        public uint NumberOfKeys
        {
            get;
            private set;
        }

        /// <summary>
        /// Key type
        /// </summary>
        public Twn4_Desfire_KeyType KeyType
        {
            get;
            private set;
        }

        /// <summary>
        /// Convert to string type
        /// </summary>
        /// <returns>value object as string</returns>
        public override string ToString()
        {
            if (data != null)
            {
                return data;
            }
            var nok = BitConverter.GetBytes(NumberOfKeys);
            var ktyp = BitConverter.GetBytes((uint)KeyType);

            var dataStr = KeySetting.ToString() + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", nok[0], nok[1], nok[2], nok[3]);
            return dataStr + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ktyp[0], ktyp[1], ktyp[2], ktyp[3]);
        }
    }

    /// <summary>
    /// Container for DESFire file settings. Used in <see cref="TWN4Library.Twn4_Api_Lib.Twn4_Api_DESFIRE.API_DESFIRE_GetFileSettings"/>
    /// </summary>
    public class DESFireFileSettings
    {
        string data;
        /// <summary>
        /// Create new instance with record file settings.
        /// </summary>
        /// <param name="fileType">File type</param>
        /// <param name="commSet">Communication settings</param>
        /// <param name="accessRights">Access rights</param>
        /// <param name="recordFileSettings">Record file settings value object <see cref="DESFireRecordFileSettings"/></param>
        public DESFireFileSettings(Twn4_Desfire_FileType fileType, Twn4_Desfire_CommSet commSet, ushort accessRights, DESFireRecordFileSettings recordFileSettings)
            : this(fileType, commSet, accessRights)
        {
            this.RecordFileSettings = recordFileSettings;
        }

        /// <summary>
        /// Create new instance with data file settings.
        /// </summary>
        /// <param name="fileType">File type</param>
        /// <param name="commSet">Communication settings</param>
        /// <param name="accessRights">Access rights</param>
        /// <param name="dataFileSettings">Data file settings value object <see cref="DESFireDataFileSettings"/></param>
        public DESFireFileSettings(Twn4_Desfire_FileType fileType, Twn4_Desfire_CommSet commSet, ushort accessRights, DESFireDataFileSettings dataFileSettings)
            : this(fileType, commSet, accessRights)
        {
            this.DataFileSettings = dataFileSettings;
        }

        /// <summary>
        /// Create new instance with value file settings.
        /// </summary>
        /// <param name="fileType">File type</param>
        /// <param name="commSet">Communication settings</param>
        /// <param name="accessRights">Access rights</param>
        /// <param name="valueFileSettings">Value file settings value object <see cref="DESFireValueFileSettings"/></param>
        public DESFireFileSettings(Twn4_Desfire_FileType fileType, Twn4_Desfire_CommSet commSet, ushort accessRights, DESFireValueFileSettings valueFileSettings)
            : this(fileType, commSet, accessRights)
        {
            this.ValueFileSettings = valueFileSettings;
        }


        /// <summary>
        /// Shared by the public constructors. The caller must pass sub-settings that match
        /// fileType, because ToString picks the sub-object by FileType.
        /// </summary>
        private DESFireFileSettings(Twn4_Desfire_FileType fileType, Twn4_Desfire_CommSet commSet, ushort accessRights)
        {
            this.data           = null;
            this.FileType       = fileType;
            this.CommSet        = commSet;
            this.AccessRights   = accessRights;
        }

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public DESFireFileSettings(string data)
        {
            // Reply layout: characters 0..3 are skipped, then file type at 4..5, comm setting at
            // 6..7, access rights at 8..11 (low byte first), and sub-settings from 12 onward.
            this.data       = data;
            this.FileType   = (Twn4_Desfire_FileType)data.Substring(4, 2).EncodeStringByte();
            this.CommSet    = (Twn4_Desfire_CommSet)data.Substring(6, 2).EncodeStringByte();
            this.AccessRights = BitConverter.ToUInt16(data.Substring(8, 2 * 2).EncodeStringByteToList().ToArray(), 0);

            var fileSettings = data.Substring(12);
            // A file type byte above 4 is not a defined member and throws here.
            switch (FileType)
            {
                case Twn4_Desfire_FileType.STD_DATA_FILE:
                case Twn4_Desfire_FileType.BACKUP_DATA_FILE:
                    this.DataFileSettings = new DESFireDataFileSettings(fileSettings);
                    break;

                case Twn4_Desfire_FileType.VALUE_FILE:
                    this.ValueFileSettings = new DESFireValueFileSettings(fileSettings);
                    break;

                case Twn4_Desfire_FileType.LINEAR_RECORD_FILE:
                case Twn4_Desfire_FileType.CYCLIC_RECORD_FILE:
                    this.RecordFileSettings = new DESFireRecordFileSettings(fileSettings);
                    break;

                default:
                    throw new Exception("Unknown file type");
            }
        }

        /// <summary>
        /// File type
        /// </summary>
        public Twn4_Desfire_FileType FileType
        {
            get;
            private set;
        }

        /// <summary>
        /// Communication settings
        /// </summary>
        public Twn4_Desfire_CommSet CommSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Access rights
        /// </summary>
        public ushort AccessRights
        {
            get;
            private set;
        }

        /// <summary>
        /// Record file settings value object <see cref="DESFireRecordFileSettings"/>
        /// </summary>
        public DESFireRecordFileSettings RecordFileSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Data file settings value object <see cref="DESFireDataFileSettings"/>
        /// </summary>
        public DESFireDataFileSettings DataFileSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Value file settings value object <see cref="DESFireValueFileSettings"/>
        /// </summary>
        public DESFireValueFileSettings ValueFileSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Convert to string type
        /// </summary>
        /// <returns>value object as string</returns>
        public override string ToString()
        {
            if (data != null)
            {
                return data;
            }
            var ar = BitConverter.GetBytes(AccessRights);
            // Built output has no 4-character prefix: it is type, comm setting and two
            // access-right bytes, 8 characters, followed by the sub-settings.
            var dataStr = string.Format("{0:X2}{1:X2}", (byte)FileType, (byte)CommSet) + string.Format("{0:X2}{1:X2}", ar[0], ar[1]);
            switch (FileType)
            {
                case Twn4_Desfire_FileType.STD_DATA_FILE:
                case Twn4_Desfire_FileType.BACKUP_DATA_FILE:
                    dataStr += DataFileSettings.ToString();
                    break;

                case Twn4_Desfire_FileType.VALUE_FILE:
                    dataStr += ValueFileSettings.ToString();
                    break;

                case Twn4_Desfire_FileType.LINEAR_RECORD_FILE:
                case Twn4_Desfire_FileType.CYCLIC_RECORD_FILE:
                    dataStr += RecordFileSettings.ToString();
                    break;

                default:
                    throw new Exception("Unknown file type");
            }
            return dataStr;
        }
    }

    /// <summary>
    /// Value object for DESFire data file settings.Used in in <see cref="DESFireFileSettings"/>
    /// </summary>
    public class DESFireRecordFileSettings
    {
        string data;

        /// <summary>
        /// Value object for DESFire data file settings. Used in in <see cref="DESFireFileSettings"/>
        /// </summary>
        /// <param name="recordSize">Record file size</param>
        /// <param name="maxNuberOfRecords">Max number of records</param>
        /// <param name="currentNumberOfRecords">Current number of records</param>
        public DESFireRecordFileSettings(uint recordSize, uint maxNuberOfRecords, uint currentNumberOfRecords)
        {
            this.data = null;
            this.RecordSize = recordSize;
            this.MaxNuberOfRecords = maxNuberOfRecords;
            this.CurrentNumberOfRecords = currentNumberOfRecords;
        }

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public DESFireRecordFileSettings(string data)
        {
            this.data = data;
            // Each field is read low byte first on little-endian hosts, so "10000000" gives
            // RecordSize 16. At least 24 characters must be present.
            this.RecordSize             = BitConverter.ToUInt32(data.Substring(0, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.MaxNuberOfRecords      = BitConverter.ToUInt32(data.Substring(4 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.CurrentNumberOfRecords = BitConverter.ToUInt32(data.Substring(8 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
        }

        /// <summary>
        /// Record file size
        /// </summary>
        public uint RecordSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Max number of records
        /// </summary>
        public uint MaxNuberOfRecords
        {
            get;
            private set;
        }

        /// <summary>
        /// Current number of records
        /// </summary>
        public uint CurrentNumberOfRecords
        {
            get;
            private set;
        }

        /// <summary>
        /// Convert to string type
        /// </summary>
        /// <returns>value object as string</returns>
        public override string ToString()
        {
            if (data != null)
            {
                return data;
            }
            var rs = BitConverter.GetBytes(RecordSize);
            var mnr = BitConverter.GetBytes(MaxNuberOfRecords);
            var cnr = BitConverter.GetBytes(CurrentNumberOfRecords);

            var dataStr = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", rs[0], rs[1], rs[2], rs[3]);
            dataStr += string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", mnr[0], mnr[1], mnr[2], mnr[3]);
            return dataStr + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", cnr[0], cnr[1], cnr[2], cnr[3]);
        }
    }

    /// <summary>
    /// Value object for DESfire value file settings. Used in <see cref="DESFireFileSettings"/>
    /// </summary>
    public class DESFireValueFileSettings
    {
        string data;

        /// <summary>
        /// Value object for DESfire value file settings. Used in <see cref="DESFireFileSettings"/>
        /// </summary>
        /// <param name="lowerLimit">Lower limit for value</param>
        /// <param name="upperLimit">Upper limit for value</param>
        /// <param name="limitedCreditValue">Value for limited credit feature. Value is used to extend upper bounduries <see cref="TWN4Library.Twn4_Api_Lib.Twn4_Api_DESFIRE.API_DESFIRE_LimitedCredit"/></param>
        /// <param name="limitedCreditEnabled">Is limited credit enabled</param>
        public DESFireValueFileSettings(int lowerLimit, int upperLimit, int limitedCreditValue, bool limitedCreditEnabled)
        {
            this.data = null;
            this.LowerLimit = lowerLimit;
            this.UpperLimit = upperLimit;
            this.LimitedCreditValue = limitedCreditValue;
            this.LimitedCreditEnabled = limitedCreditEnabled;
        }

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public DESFireValueFileSettings(string data)
        {
            this.data = data;
            // The limits are signed, so "FFFFFFFF" gives -1.
            this.LowerLimit         = BitConverter.ToInt32(data.Substring(0, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.UpperLimit         = BitConverter.ToInt32(data.Substring(4 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.LimitedCreditValue = BitConverter.ToInt32(data.Substring(8 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            // Only the first byte of the last field decides the flag: any nonzero value there is
            // true.
            this.LimitedCreditEnabled = BitConverter.ToBoolean(data.Substring(12 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
        }

        /// <summary>
        /// Lower limit for value
        /// </summary>
        public int LowerLimit
        {
            get;
            private set;
        }

        /// <summary>
        /// Upper limit for value
        /// </summary>
        public int UpperLimit
        {
            get;
            private set;
        }

        /// <summary>
        /// Value for limited credit feature. Value is used to extend upper bounduries <see cref="TWN4Library.Twn4_Api_Lib.Twn4_Api_DESFIRE.API_DESFIRE_LimitedCredit"/>
        /// </summary>
        public int LimitedCreditValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Is limited credit enabled
        /// </summary>
        public bool LimitedCreditEnabled
        {
            get;
            private set;
        }

        /// <summary>
        /// Convert to string type
        /// </summary>
        /// <returns>value object as string</returns>
        public override string ToString()
        {
            if (data != null)
            {
                return data;
            }
            var ll = BitConverter.GetBytes(LowerLimit);
            var ul = BitConverter.GetBytes(UpperLimit);
            var clv = BitConverter.GetBytes(LimitedCreditValue);
            // true is written as "01000000" and false as "00000000".
            var limen = BitConverter.GetBytes(Convert.ToUInt32(LimitedCreditEnabled));

            string dataStr = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ll[0], ll[1], ll[2], ll[3]);
            dataStr += string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ul[0], ul[1], ul[2], ul[3]);
            dataStr += string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", clv[0], clv[1], clv[2], clv[3]);
            return dataStr + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", limen[0], limen[1], limen[2], limen[3]);
        }
    }

    /// <summary>
    /// Value object for iClass PAC bits return type <see cref="Twn4_Api_ICLASS.API_ICLASS_GetPACBits"/>
    /// </summary>
    public class ICLASSGetPACBitsReturnType
    {
        string data;

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public ICLASSGetPACBitsReturnType(string data)
        {
            // Layout: two bytes are skipped, byte 2 holds the bit count, byte 3 the PAC byte
            // count, and the PAC bytes follow. A count of 3 reads 6 characters starting at 8.
            this.data = data;
            this.PACBitCnt = data.Substring(2 * 2, 2 * 1).EncodeStringByte();

            int pacSize = data.Substring(3 * 2, 2 * 1).EncodeStringByte() * 2;
            this.PAC = data.Substring(4 * 2, pacSize).EncodeStringByteToList().ToArray();
        }

        /// <summary>
        /// Total length of PAC bits
        /// </summary>
        public byte PACBitCnt
        {
            get;
            private set;
        }

        /// <summary>
        /// PAC values
        /// </summary>
        public byte[] PAC
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Value object for ISO7816 exchange APDU return type <see cref="Twn4_Api_ISO7816.ISO7816_ExchangeAPDU"/>
    /// </summary>
    public class ISO7816ExchangeAPDUReturnType
    {
        string data;

        /// <summary>
        /// Create new instance. Used for internall response
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public ISO7816ExchangeAPDUReturnType(string data)
        {
            this.data = data;
            // After the 4-character status, everything up to the last 4 characters before the
            // closing carriage return is response data, and those last two bytes are the status
            // word. The input must hold at least 8 characters.
            this.RXData         = data.Substring(2 * 2, data.TrimEnd('\r').Length - (4 * 2)).EncodeStringByteToList().ToArray();
            // The status bytes are read low byte first on little-endian hosts, so a trailing
            // "0090" yields 0x9000.
            this.StatusWord     = BitConverter.ToUInt16(data.Substring((RXData.Length + 2) * 2, 2 * 2).EncodeStringByteToList().ToArray(), 0);
        }

        /// <summary>
        /// RX data
        /// </summary>
        public byte[] RXData
        {
            get;
            private set;
        }

        /// <summary>
        /// Status word
        /// </summary>
        public ushort StatusWord
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// value object for RF general type <see cref="Twn4_Api_RFGeneral"/>
    /// </summary>
    public class RFTagTypesReturnType
    {
        string data;

        /// <summary>
        /// value object for RF general type <see cref="Twn4_Api_RFGeneral"/>
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public RFTagTypesReturnType(string data)
        {
            this.data = data;
            // After the 4-character status come two four-byte masks, LF then HF, each read low byte
            // first on little-endian hosts. At least 20 characters are required.
            this.LFTagTypes = BitConverter.ToUInt32(data.Substring(2 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
            this.HFTagTypes = BitConverter.ToUInt32(data.Substring(6 * 2, 4 * 2).EncodeStringByteToList().ToArray(), 0);
        }

        /// <summary>
        /// Supported LF tag types
        /// </summary>
        public uint LFTagTypes
        {
            get;
            private set;
        }

        /// <summary>
        /// Supported HF tag types
        /// </summary>
        public uint HFTagTypes
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Version object for system general type <see cref="Twn4_Api_SystemGeneral"/>
    /// </summary>
    public class SYSGetVersionStringReturnType
    {
        string data;

        /// <summary>
        /// Version object for system general type <see cref="Twn4_Api_SystemGeneral"/>
        /// </summary>
        /// <param name="data">Data to be parsed</param>
        public SYSGetVersionStringReturnType(string data)
        {
            this.data = data;
            // The first byte is skipped and the remaining bytes are decoded as ASCII. An odd
            // trailing character is dropped by the byte conversion.
            this.Version = Encoding.ASCII.GetString(data.Substring(1 * 2, data.Length - (1 * 2)).EncodeStringByteToList().ToArray());
        }

        /// <summary>
        /// Firmware version string
        /// </summary>
        public string Version
        {
            get;
            private set;
        }
    }
}
