/*
 * Enumerations shared by the TWN4 library: the result kinds a parsed reply can carry, the command
 * codes that open each request, and the argument values passed to peripheral and DESFire commands.
 * Each enum's underlying type sets how many bytes it takes when written. Twn4_Api goes out as two
 * bytes from the transaction's send builder, while Twn4_Desfire_KeyType is a uint and is written
 * as four bytes in the master key settings string.
 */
namespace TWN4Library.Twn4_Api_Lib
{
    /// <summary>
    /// Type of data received from module. <see cref="Twn4_Transaction"/>
    /// </summary>
    public enum Twn4_DataType
    {
        /// <summary>
        /// Result kind carried by each parsed reply. The transaction and the sequence treat a VOID
        /// result as never failed, whatever its Success flag, while any other kind with Success
        /// false causes a retry or counts as an error.
        /// </summary>
        VOID,
        VALUE,
        LIST,
        SUCCESS,
        CARD_TAG,
        FILE_SETTINGS,
        KEY_SETTINGS,
        ISO7816_ExchangeAPDU_RETURN_TYPE,
        RF_TagTypes_RETURN_TYPE,
        ICLASS_GetPACBits_RETURN_TYPE,
        SYS_GetVersionString_RETURN_TYPE
    }

    /// <summary>
    /// Api enumerations
    /// </summary>
    public enum Twn4_Api : ushort
    {
        /// <summary>
        /// Each code is written low byte first on little-endian hosts, so
        /// API_DESFIRE_GetKeySettings 0x050F goes out as the hex text 0F05. In the system,
        /// peripheral, RF and DESFire entries, the low byte is shared by the group and the high
        /// byte counts up through its functions.
        /// </summary>
        API_SYS = 0x0000,
        API_SYS_GetVersionString = 0x0400,
        API_SYS_SetParameters = 0x0900,
        API_IO = 0x0001,
        API_MEM = 0x0002,
        API_CONV = 0x0003,
        API_PERIPH_GPIOConfigureOutputs = 0x0004,
        API_PERIPH_GPIOConfigureInputs = 0x0104,
        API_PERIPH_GPIOSetBits = 0x0204,
        API_PERIPH_GPIOClearBits = 0x0304,
        API_PERIPH_GPIOToggleBits = 0x0404,
        API_PERIPH_GPIOBlinkBits = 0x0504,
        API_PERIPH_GPIOTestBit = 0x0604,
        API_PERIPH_Beep = 0x0704,
        API_PERIPH_DiagLEDOn = 0x0804,
        API_PERIPH_DiagLEDOff = 0x0904,
        API_PERIPH_DiagLEDToggle = 0x0A04,
        API_PERIPH_DiagLEDIsOn = 0x0B04,
        API_PERIPH_SendWiegand = 0x0C04,
        API_PERIPH_SendOmron = 0x0D04,
        API_RF_SearchTag = 0x0005,
        API_RF_SetRFOff = 0x0105,
        API_RF_SetTagTypes = 0x0205,
        API_RF_GetTagTypes = 0x0305,
        API_RF_GetSupportedTagTypes = 0x0405,
        API_TILF = 0x0006,
        API_HITAG1S = 0x0007,
        API_HITAG2 = 0x0008,
        API_SM4X00 = 0x0009,
        API_I2C = 0x000A,
        API_MIFARECLASSIC = 0x000B,
        API_MIFAREULTRALIGHT = 0x000C,
        API_ISO15693 = 0x000D,
        API_CRYPTO = 0x000E,
        API_DESFIRE_GetApplicationIDs = 0x000F,
        API_DESFIRE_CreateApplication = 0x010F,
        API_DESFIRE_DeleteApplication = 0x020F,
        API_DESFIRE_SelectApplication = 0x030F,
        API_DESFIRE_Authenticate = 0x040F,
        API_DESFIRE_GetKeySettings = 0x050F,
        API_DESFIRE_GetFileIDs = 0x060F,
        API_DESFIRE_GetFileSettings = 0x070F,
        API_DESFIRE_ReadData = 0x080F,
        API_DESFIRE_WriteData = 0x090F,
        API_DESFIRE_GetValue = 0x0A0F,
        API_DESFIRE_Credit = 0x0B0F,
        API_DESFIRE_Debit = 0x0C0F,
        API_DESFIRE_LimitedCredit = 0x0D0F,
        API_DESFIRE_FreeMem = 0x0E0F,
        API_DESFIRE_FormatCard = 0x0F0F,
        API_DESFIRE_CreateDataFile = 0x100F,
        API_DESFIRE_CreateValueFile = 0x110F,
        API_DESFIRE_GetVersion = 0x120F,
        API_DESFIRE_DeleteFile = 0x130F,
        API_DESFIRE_CommitTransaction = 0x140F,
        API_DESFIRE_AbortTransaction = 0x150F,
        API_DESFIRE_GetCardUID = 0x160F,
        API_DESFIRE_GetKeyVersion = 0x170F,
        API_DESFIRE_ChangeKeySettings = 0x180F,
        API_DESFIRE_ChangeKey = 0x190F,
        API_DESFIRE_ChangeFileSettings = 0x1A0F,
        API_DESFIRE_DisableFormatCard = 0x1B0F,
        API_DESFIRE_EnableRandomID = 0x1C0F,
        API_DESFIRE_SetDefaultKey = 0x1D0F,
        API_DESFIRE_SetATS = 0x1E0F,
        API_ISO7816 = 0x0010,
        ISO7816_ExchangeAPDU = 0x510F,
        API_ICLASS_GetPACBits = 0x0011,
        API_ISO14443 = 0x0012,
        API_ISO14443_4_TDX = 0x0312,
        API_LF = 0x0013,
        API_HF = 0x0014,
        API_AT55 = 0x0015,
        API_NFCIP = 0x0016,
        API_NFCLLCP = 0x0017,
        API_NFCSNEP = 0x0018,
        API_EM4150 = 0x0019
    }

    /// <summary>
    /// Define TWN4 tag beep frequency
    /// </summary>
    public enum Twn4_Periph_Beep_Frequency : ushort
    {
        BEEP_FREQUENCY_HIGH = 2400,
        BEEP_FREQUENCY_LOW = 2057
    }

    /// <summary>
    /// TWN4 peripheral output type
    /// </summary>
    public enum Twn4_Periph_OutputType : byte
    {
        PUSH_PULL,
        OPEN_DRAIN
    }

    /// <summary>
    /// TWN4 pull up down
    /// </summary>
    public enum Twn4_Periph_PullUpDown : byte
    {
        NO_PULL,
        PULL_UP,
        PULL_DOWN
    }


    /// <summary>
    /// TWN4 peripheral bits
    /// </summary>
    public enum Twn4_Periph_Bits : byte
    {
        /// <summary>
        /// Single-bit masks that can be ORed together; ALL_LEDS 0x07 is RED_LED 0x01 | GREEN_LED
        /// 0x02 | YELLOW_LED 0x04.
        /// </summary>
        RED_LED = 0x01,
        GREEN_LED = 0x02,
        YELLOW_LED = 0x04,
        ALL_LEDS = 0x07,
    }

    /// <summary>
    /// TWN4 desfire file type field
    /// </summary>
    public enum Twn4_Desfire_FileType : byte
    {
        /// <summary>
        /// Values run from 0 to 4 in order. DESFireFileSettings picks data, value or record
        /// settings from this value and throws for any value outside these five.
        /// </summary>
        STD_DATA_FILE,
        BACKUP_DATA_FILE,
        VALUE_FILE,
        LINEAR_RECORD_FILE,
        CYCLIC_RECORD_FILE
    }

    /// <summary>
    /// TWN4 desfire file comm set
    /// </summary>
    public enum Twn4_Desfire_CommSet : byte
    {
        /// <summary>
        /// PLAIN starts at 0x01, so PLAIN_MACED is 0x02 and FULLY_ENC is 0x03; 0x00 has no name
        /// here.
        /// </summary>
        PLAIN = 0x01,
        PLAIN_MACED,
        FULLY_ENC
    }

    /// <summary>
    /// TWN4 desfire authenticate mode
    /// </summary>
    public enum Twn4_Desfire_AuthMode : byte
    {
        COMPATIBLE,
        EV1
    }

    /// <summary>
    /// TWN4 desfire crypto environment
    /// </summary>
    public enum Twn4_Desfire_CryptoEnv : byte
    {
        CRYPTO_ENV0,
        CRYPTO_ENV1,
        CRYPTO_ENV2,
        CRYPTO_ENV3
    }

    /// <summary>
    /// TWN4 desfire key type
    /// </summary>
    public enum Twn4_Desfire_KeyType : uint
    {
        /// <summary>
        /// Written as four bytes in DESFireMasterKeySettings, low byte first on little-endian
        /// hosts, so TYPE_AES, value 2, becomes 02000000.
        /// </summary>
        TYPE_3DES,
        TYPE_3K3DES,
        TYPE_AES
    }
}
