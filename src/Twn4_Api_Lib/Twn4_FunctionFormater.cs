/*
 * Builds command descriptions as object arrays: element 0 is the Twn4_Api function id, followed by
 * that function's parameters in order. Enums are cast to byte, except the beep frequency, which is
 * cast to ushort, so each slot holds a plain numeric type with a fixed width. Some functions put a
 * length byte before a byte array and others pass the array alone. ResultFormater pairs each of
 * these function ids with the parser for its reply.
 */
namespace TWN4Library.Twn4_Api_Lib
{
    public sealed class Twn4_FunctionFormater
    {
        /// <summary>
        /// The private constructor leaves only the static builders usable.
        /// </summary>
        private Twn4_FunctionFormater() { }

        
		/// <summary>
		/// maxAidCnt caps how many ids the reply may hold; ResultFormater parses it as a list of
		/// eight-character elements.
		/// </summary>
		public static object[] GetApplicationIDs(Twn4_Desfire_CryptoEnv cryptoEnv, byte maxAidCnt)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetApplicationIDs, (byte)cryptoEnv, maxAidCnt };
        }

		/// <summary>
		/// The settings object itself is placed in the array, not its text form.
		/// </summary>
		public static object[] CreateApplication(Twn4_Desfire_CryptoEnv cryptoEnv, uint aid, DESFireMasterKeySettings keySettings)
        {
            return new object[] { Twn4_Api.API_DESFIRE_CreateApplication,(byte)cryptoEnv, aid, keySettings };
        }

		public static object[] DeleteApplication(Twn4_Desfire_CryptoEnv cryptoEnv, uint aid)
        {
            return new object[] { Twn4_Api.API_DESFIRE_DeleteApplication,(byte)cryptoEnv, aid };
        }

		public static object[] SelectApplication(Twn4_Desfire_CryptoEnv cryptoEnv, uint aid)
        {
            return new object[] { Twn4_Api.API_DESFIRE_SelectApplication, (byte)cryptoEnv, aid };
        }

		/// <summary>
		/// The key's length goes in as a byte just before the key; a null key throws at key.Length.
		/// </summary>
		public static object[] Authenticate(Twn4_Desfire_CryptoEnv cryptoEnv, byte keyNoTag, byte[] key, Twn4_Desfire_KeyType keyType, Twn4_Desfire_AuthMode mode)
        {
            return new object[] { Twn4_Api.API_DESFIRE_Authenticate, (byte)cryptoEnv, keyNoTag, (byte)key.Length, key, (byte)keyType, (byte)mode };
        }

		public static object[] GetKeySettings(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetKeySettings, (byte)cryptoEnv };
        }

		public static object[] GetFileIDs(Twn4_Desfire_CryptoEnv cryptoEnv, byte maxFileIDCount)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetFileIDs, (byte)cryptoEnv, maxFileIDCount };
        }

		public static object[] GetFileSettings(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetFileSettings, (byte)cryptoEnv, fileNo };
        }

		/// <summary>
		/// length is a byte, so one read asks for at most 255 bytes; offset is a ushort.
		/// </summary>
		public static object[] ReadData(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, ushort offset, byte length, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_ReadData, (byte)cryptoEnv, fileNo, offset, length, (byte)commSet };
        }

		/// <summary>
		/// The length byte comes from data.Length cast to byte, so a 300-byte array gives a length
		/// of 44 while all 300 bytes stay in the array.
		/// </summary>
		public static object[] WriteData(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, ushort offset, byte[] data, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_WriteData, (byte)cryptoEnv, fileNo, offset, (byte)data.Length, data, (byte)commSet };
        }

		/// <summary>
		/// The reply is read as a fixed four-byte value.
		/// </summary>
		public static object[] GetValue(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetValue, (byte)cryptoEnv, fileNo, (byte)commSet };
        }

		/// <summary>
		/// value is a full uint; Debit and LimitedCredit use the same layout.
		/// </summary>
		public static object[] Credit(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, uint value, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_Credit, (byte)cryptoEnv, fileNo, value, (byte)commSet };
        }

		public static object[] Debit(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, uint value, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_Debit, (byte)cryptoEnv,fileNo, value, (byte)commSet };
        }

		public static object[] LimitedCredit(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, uint value, Twn4_Desfire_CommSet commSet)
        {
            return new object[] { Twn4_Api.API_DESFIRE_LimitedCredit, (byte)cryptoEnv, fileNo, value, (byte)commSet };
        }

		/// <summary>
		/// Only the crypto environment is sent; the reply is a fixed two-byte value.
		/// </summary>
		public static object[] FreeMem(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_FreeMem, (byte)cryptoEnv };
        }

		public static object[] FormatCard(Twn4_Desfire_CryptoEnv cryptoEnv)
        { 
            return new object[] { Twn4_Api.API_DESFIRE_FormatCard, (byte)cryptoEnv };
        }

		/// <summary>
		/// Takes the same DESFireFileSettings type as CreateValueFile, placed after the file
		/// number.
		/// </summary>
		public static object[] CreateDataFile(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, DESFireFileSettings fileSettings)
        {
            return new object[] { Twn4_Api.API_DESFIRE_CreateDataFile, (byte)cryptoEnv, fileNo, fileSettings };
        }

		public static object[] CreateValueFile(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, DESFireFileSettings fileSettings)
        {
            return new object[] { Twn4_Api.API_DESFIRE_CreateValueFile, (byte)cryptoEnv, fileNo, fileSettings };
        }

		public static object[] GetVersion(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetVersion, (byte)cryptoEnv };
        }

		public static object[] DeleteFile(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo)
        {
            return new object[] { Twn4_Api.API_DESFIRE_DeleteFile, (byte)cryptoEnv, fileNo };
        }

		public static object[] CommitTransaction(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_CommitTransaction, (byte)cryptoEnv };
        }

		public static object[] AbortTransaction(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_AbortTransaction, (byte)cryptoEnv };
        }

		/// <summary>
		/// bufferSize caps the UID length; the reply is parsed as a count-prefixed array.
		/// </summary>
		public static object[] GetCardUID(Twn4_Desfire_CryptoEnv cryptoEnv, byte bufferSize)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetCardUID, (byte)cryptoEnv, bufferSize };
        }

		public static object[] GetKeyVersion(Twn4_Desfire_CryptoEnv cryptoEnv, byte keyNo)
        {
            return new object[] { Twn4_Api.API_DESFIRE_GetKeyVersion, (byte)cryptoEnv, keyNo };
        }

		public static object[] ChangeKeySettings(Twn4_Desfire_CryptoEnv cryptoEnv, DESFireMasterKeySettings keySettings)
        {
            return new object[] { Twn4_Api.API_DESFIRE_ChangeKeySettings, (byte)cryptoEnv, keySettings };
        }

		/// <summary>
		/// Each key carries its own length byte; keyVersion and the settings object follow the new
		/// key.
		/// </summary>
		public static object[] ChangeKey(Twn4_Desfire_CryptoEnv cryptoEnv, byte keyNo, byte[] oldKey, byte[] newKey, byte keyVersion, DESFireMasterKeySettings keySettings)
        {
            return new object[] { Twn4_Api.API_DESFIRE_ChangeKey, (byte)cryptoEnv, keyNo, (byte)oldKey.Length, oldKey, (byte)newKey.Length, newKey, keyVersion, keySettings };
        }

		/// <summary>
		/// The communication setting is cast to byte, and both access-rights values are ushorts,
		/// old before new.
		/// </summary>
		public static object[] ChangeFileSettings(Twn4_Desfire_CryptoEnv cryptoEnv, byte fileNo, Twn4_Desfire_CommSet newCommSet, ushort oldAccessRights, ushort newAccessRights)
        {
            return new object[] { Twn4_Api.API_DESFIRE_ChangeFileSettings, (byte)cryptoEnv, fileNo, (byte)newCommSet, oldAccessRights, newAccessRights };
        }

		public static object[] DisableFormatCard(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_DisableFormatCard, (byte)cryptoEnv };
        }

		public static object[] EnableRandomID(Twn4_Desfire_CryptoEnv cryptoEnv)
        {
            return new object[] { Twn4_Api.API_DESFIRE_EnableRandomID, (byte)cryptoEnv };
        }

		/// <summary>
		/// Unlike Authenticate, the key goes in without a length byte.
		/// </summary>
		public static object[] SetDefaultKey(Twn4_Desfire_CryptoEnv cryptoEnv, byte[] key, byte keyVersion)
        {
            return new object[] { Twn4_Api.API_DESFIRE_SetDefaultKey, (byte)cryptoEnv, key, keyVersion };
        }

		/// <summary>
		/// The ATS bytes also go in without a length byte.
		/// </summary>
		public static object[] SetATS(Twn4_Desfire_CryptoEnv cryptoEnv, byte[] ats)
        {
            return new object[] { Twn4_Api.API_DESFIRE_SetATS, (byte)cryptoEnv, ats };
        }

        /// <summary>
        /// maxIDBytes caps the ID length; the reply is parsed as a card tag.
        /// </summary>
        public static object[] SearchTag(byte maxIDBytes)
        {
            return new object[] { Twn4_Api.API_RF_SearchTag, maxIDBytes };
        }

		public static object[] GetTagTypes()
        {
            //The device has no command parameters for this function.
            return new object[] { Twn4_Api.API_RF_GetTagTypes };
        }

		/// <summary>
		/// Two uints, LF first, then HF.
		/// </summary>
		public static object[] SetTagTypes(uint tagTypesLF, uint tagTypesHF)
        {
            return new object[] { Twn4_Api.API_RF_SetTagTypes, tagTypesLF, tagTypesHF  };
        }

		/// <summary>
		/// The frequency is cast to ushort, the only enum here that is not cast to byte; both times
		/// are ushorts.
		/// </summary>
		public static object[] Beep(byte volume, Twn4_Periph_Beep_Frequency frequency, ushort onTime, ushort offTime)
        {
            return new object[] { Twn4_Api.API_PERIPH_Beep, volume, (ushort)frequency, onTime, offTime };
        }

		/// <summary>
		/// All three enums are narrowed to byte.
		/// </summary>
		public static object[] GPIOConfigureOutputs(Twn4_Periph_Bits bits, Twn4_Periph_PullUpDown pullUpDown, Twn4_Periph_OutputType outputType)
        {
            return new object[] { Twn4_Api.API_PERIPH_GPIOConfigureOutputs, (byte)bits,(byte)pullUpDown,(byte)outputType };
        }

		public static object[] GPIOSetBits(Twn4_Periph_Bits bits)
        {
            return new object[] { Twn4_Api.API_PERIPH_GPIOSetBits, (byte)bits };
        }

		public static object[] GPIOClearBits(Twn4_Periph_Bits bits)
        {
            return new object[] { Twn4_Api.API_PERIPH_GPIOClearBits, (byte)bits };
        }

		/// <summary>
		/// header and txData go in without length bytes, and maxRXByteCnt is a ushort, whereas TDX
		/// uses a byte.
		/// </summary>
		public static object[] ExchangeAPDU(byte channel, byte[] header, byte[] txData, ushort maxRXByteCnt)
        {
            return new object[] { Twn4_Api.ISO7816_ExchangeAPDU, channel, header, txData, maxRXByteCnt };
        }

		/// <summary>
		/// The transmit length is a byte from tx.Length, so an array over 255 bytes wraps in the
		/// same way as WriteData.
		/// </summary>
		public static object[] TDX(byte[] tx, byte maxRXByteCnt)
        {
            return new object[] { Twn4_Api.API_ISO14443_4_TDX, (byte)tx.Length, tx, maxRXByteCnt };
        }

		/// <summary>
		/// maxPACBytes caps the length of the PAC data in the reply.
		/// </summary>
		public static object[] GetPACBits(byte maxPACBytes)
        {
            return new object[] { Twn4_Api.API_ICLASS_GetPACBits, maxPACBytes };
        }

        public static object[] GetVersionString(byte maxLen)
        {
            return new object[] { Twn4_Api.API_SYS_GetVersionString, maxLen };
        }

        /// <summary>
        /// The TLV block has a length-byte prefix; its reply is parsed as VOID.
        /// </summary>
        public static object[] SetParameters(byte[] tlv)
        {
            return new object[] { Twn4_Api.API_SYS_SetParameters,(byte)tlv.Length, tlv };
        }
    }
}
