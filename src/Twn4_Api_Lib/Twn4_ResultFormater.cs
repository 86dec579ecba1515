/*
 * Maps each API function to the way its raw reply is parsed. It returns a Twn4_Data built with the
 * matching data type and, for fixed-size values or lists, the element length in hex characters.
 * Peripheral commands that return nothing are checked by ValidateVoid, which accepts only the
 * exact reply "00\r" and throws otherwise. Group ids and functions with no parser fall through to
 * null, so callers must handle a null result.
 */
using System;

namespace TWN4Library.Twn4_Api_Lib
{
    internal sealed class Twn4_ResultFormater
    {
        /// <summary>
        /// The carriage return that ends every reply is part of the comparison, so any other text,
        /// even one that differs only in its ending, throws.
        /// </summary>
        private static Twn4_Data ValidateVoid(string data)
        {
            if (data != "00\r")
            {
                throw new Exception("Invalid void");
            }
            else
            {
                // The result is built from an empty string, which Twn4_Result scores as Success
                // false, so here success shows only as the absence of an exception.
                return new Twn4_Data(Twn4_DataType.VOID, string.Empty);
            }
        }

        public static Twn4_Data GetResult(Twn4_Api api, string data)
        {
            switch (api)
            {
                case Twn4_Api.API_SYS_SetParameters:
                    // Unlike the peripheral void commands, this reply goes through Twn4_Data, so
                    // it is judged by the "0001" status rather than by ValidateVoid.
                    return new Twn4_Data(Twn4_DataType.VOID, data);
                case Twn4_Api.API_SYS_GetVersionString:
                    return new Twn4_Data(Twn4_DataType.SYS_GetVersionString_RETURN_TYPE, data);
                case Twn4_Api.API_PERIPH_SendWiegand:
                case Twn4_Api.API_PERIPH_SendOmron:
                case Twn4_Api.API_PERIPH_GPIOConfigureOutputs:
                case Twn4_Api.API_PERIPH_GPIOConfigureInputs:
                case Twn4_Api.API_PERIPH_GPIOSetBits:
                case Twn4_Api.API_PERIPH_GPIOClearBits:
                case Twn4_Api.API_PERIPH_GPIOToggleBits:
                case Twn4_Api.API_PERIPH_GPIOBlinkBits:
                case Twn4_Api.API_PERIPH_Beep:
                case Twn4_Api.API_PERIPH_DiagLEDOn:
                case Twn4_Api.API_PERIPH_DiagLEDOff:
                case Twn4_Api.API_PERIPH_DiagLEDToggle:
                    return ValidateVoid(data);
                // The answer is read only through Success, which is true when the status is
                // "0001".
                case Twn4_Api.API_PERIPH_DiagLEDIsOn:
                case Twn4_Api.API_PERIPH_GPIOTestBit:
                    return new Twn4_Data(Twn4_DataType.SUCCESS, data);
                // Group ids have no parser and fall through to the null at the end.
                case Twn4_Api.API_SYS:
                case Twn4_Api.API_IO:
                case Twn4_Api.API_MEM:
                case Twn4_Api.API_CONV:
                    break;
                // Parsed by CardTagParser into tag type, bit count and ID text.
                case Twn4_Api.API_RF_SearchTag:
                    return new Twn4_Data(Twn4_DataType.CARD_TAG, data);
                case Twn4_Api.API_RF_SetRFOff:
                case Twn4_Api.API_RF_SetTagTypes:
                    return ValidateVoid(data);
                case Twn4_Api.API_RF_GetTagTypes:
                    return new Twn4_Data(Twn4_DataType.RF_TagTypes_RETURN_TYPE, data);
				case Twn4_Api.API_RF_GetSupportedTagTypes:
				case Twn4_Api.API_TILF:
                case Twn4_Api.API_HITAG1S:
                case Twn4_Api.API_HITAG2:
                case Twn4_Api.API_SM4X00:
                case Twn4_Api.API_I2C:
                case Twn4_Api.API_MIFARECLASSIC:
                case Twn4_Api.API_MIFAREULTRALIGHT:
                case Twn4_Api.API_ISO15693:
                case Twn4_Api.API_CRYPTO:
                    break;
                // Eight hex characters per element, so a count of 02 yields two four-byte arrays
                // in Items.
                case Twn4_Api.API_DESFIRE_GetApplicationIDs:
                    return new Twn4_Data(Twn4_DataType.LIST, data, 8);
                case Twn4_Api.API_DESFIRE_CreateApplication:
                case Twn4_Api.API_DESFIRE_DeleteApplication:
                case Twn4_Api.API_DESFIRE_SelectApplication:
                case Twn4_Api.API_DESFIRE_Authenticate:
                case Twn4_Api.API_DESFIRE_WriteData:
                case Twn4_Api.API_DESFIRE_Credit:
                case Twn4_Api.API_DESFIRE_Debit:
                case Twn4_Api.API_DESFIRE_LimitedCredit:
                case Twn4_Api.API_DESFIRE_FormatCard:
                case Twn4_Api.API_DESFIRE_CreateDataFile:
                case Twn4_Api.API_DESFIRE_CreateValueFile:
                case Twn4_Api.API_DESFIRE_DeleteFile:
                case Twn4_Api.API_DESFIRE_CommitTransaction:
                case Twn4_Api.API_DESFIRE_AbortTransaction:
                case Twn4_Api.API_DESFIRE_ChangeKeySettings:
                case Twn4_Api.API_DESFIRE_ChangeKey:
                case Twn4_Api.API_DESFIRE_ChangeFileSettings:
                case Twn4_Api.API_DESFIRE_DisableFormatCard:
                case Twn4_Api.API_DESFIRE_EnableRandomID:
                case Twn4_Api.API_DESFIRE_SetDefaultKey:
                case Twn4_Api.API_DESFIRE_SetATS:
                    return new Twn4_Data(Twn4_DataType.SUCCESS, data);
                case Twn4_Api.API_DESFIRE_GetKeySettings:
                    return new Twn4_Data(Twn4_DataType.KEY_SETTINGS, data);
                case Twn4_Api.API_DESFIRE_GetFileIDs:
                    // Two characters per element, so each file id is one byte.
                    return new Twn4_Data(Twn4_DataType.LIST, data, 2);
                case Twn4_Api.API_DESFIRE_GetFileSettings:
                    return new Twn4_Data(Twn4_DataType.FILE_SETTINGS, data);
                // No element length, so ArrayParser reads the count-prefixed array.
                case Twn4_Api.API_DESFIRE_ReadData:
                case Twn4_Api.API_DESFIRE_GetCardUID:
                    return new Twn4_Data(Twn4_DataType.VALUE, data);
                case Twn4_Api.API_DESFIRE_GetValue:
                    // Fixed lengths in hex characters: GetValue reads 4 bytes, FreeMem 2,
                    // GetVersion 34, and key version 1.
                    return new Twn4_Data(Twn4_DataType.VALUE, data, 8);
                case Twn4_Api.API_DESFIRE_FreeMem:
                    return new Twn4_Data(Twn4_DataType.VALUE, data, 4);
                case Twn4_Api.API_DESFIRE_GetVersion:
                    return new Twn4_Data(Twn4_DataType.VALUE, data, 68);
                case Twn4_Api.API_DESFIRE_GetKeyVersion:
                    return new Twn4_Data(Twn4_DataType.VALUE, data, 2);
                case Twn4_Api.ISO7816_ExchangeAPDU:
                    return new Twn4_Data(Twn4_DataType.ISO7816_ExchangeAPDU_RETURN_TYPE, data);
                case Twn4_Api.API_ICLASS_GetPACBits:
                    return new Twn4_Data(Twn4_DataType.ICLASS_GetPACBits_RETURN_TYPE, data);
                // Also count-prefixed, like ReadData.
                case Twn4_Api.API_ISO14443_4_TDX:
					return new Twn4_Data(Twn4_DataType.VALUE, data);
				case Twn4_Api.API_AT55:
				case Twn4_Api.API_NFCIP:
				case Twn4_Api.API_NFCLLCP:
				case Twn4_Api.API_NFCSNEP:
				case Twn4_Api.API_EM4150:
				case Twn4_Api.API_ISO7816:
                case Twn4_Api.API_ISO14443:
				case Twn4_Api.API_LF:
				case Twn4_Api.API_HF:
					break;
            }

            // Reached for group ids and for functions that have no case of their own.
            return null;
        }
    }
}
