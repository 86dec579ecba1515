/*
 * Turns one device reply string into typed results. The base Twn4_Result takes the first four
 * characters as the status and sets Success; only on success does the constructor pick a parser by
 * type. Replies start with that status: value arrays and lists then hold a two-character count at
 * index 4, card tags hold three such fields, and the specialised result objects are built from the
 * whole input. elementLength, in hex characters, chooses between a fixed-size value and a
 * count-prefixed array, and sets the width of each list element.
 */
using System.Collections.Generic;

namespace TWN4Library.Twn4_Api_Lib
{
    public class Twn4_Data : Twn4_Result
    {
        private string input;

        /// <summary>
        /// The length check keeps Substring from throwing on input shorter than four characters,
        /// such as an empty string, which is then passed whole as the status.
        /// </summary>
        public Twn4_Data(Twn4_DataType type, string input, int elementLength = 0)
            : base(input.Length < 4 ? input : input.Substring(0, 4), type)
        {
            this.input = input;
            this.Type = type;

            // On failure Value, Items, ID and the settings objects stay null and IDBitCount stays
            // 0.
            if (!this.Success)
            {
                return;
            }

            switch (this.Type)
            {
                case Twn4_DataType.VALUE:
                    {
                        if (elementLength == 0)
                        {
                            ArrayParser();
                        }
                        else
                        {
                            ValueParser(elementLength);
                        }
                    }
                    break;
                case Twn4_DataType.LIST:
                    {
                        ListParser(elementLength);
                    }
                    break;
                case Twn4_DataType.CARD_TAG:
                    {
                        CardTagParser();
                    }
                    break;
                case Twn4_DataType.FILE_SETTINGS:
                    {
                        this.FileSettings = new DESFireFileSettings(input);
                    }
                    break;
                case Twn4_DataType.KEY_SETTINGS:
                    {
                        this.KeySettings = new DESFireMasterKeySettings(input);
                    }
                    break;
                case Twn4_DataType.ISO7816_ExchangeAPDU_RETURN_TYPE:
                    {
                        this.ISO7816ExchangeAPDUReturnType = new ISO7816ExchangeAPDUReturnType(input);
                    }
                    break;
                case Twn4_DataType.RF_TagTypes_RETURN_TYPE:
                    {
                        this.RFTagTypesReturnType = new RFTagTypesReturnType(input);
                    }
                    break;
                case Twn4_DataType.ICLASS_GetPACBits_RETURN_TYPE:
                    {
                        this.ICLASSGetPACBitsReturnType = new ICLASSGetPACBitsReturnType(input);
                    }
                    break;
                case Twn4_DataType.SYS_GetVersionString_RETURN_TYPE:
                    {
                        this.SYSGetVersionStringReturnType = new SYSGetVersionStringReturnType(input);
                    }
                    break;
            }
        }

        /// <summary>
        /// Count-prefixed array: for "0001" + "03" + "AABBCC", the count 03 gives 3 × 2 = 6
        /// characters read from index 6, so Value holds three bytes.
        /// </summary>
        private void ArrayParser()
        {
            this.Value = this.input.Substring(6, this.input.Substring(4, 2).EncodeStringByte() * 2).EncodeStringByteToList().ToArray();
        }

        /// <summary>
        /// elementLength counts hex characters, so 8 gives four bytes.
        /// </summary>
        private void ValueParser(int elementLength)
        {
            // No count is read; the data starts right after the four-character status.
            this.Value = this.input.Substring(4, elementLength).EncodeStringByteToList().ToArray();
        }

        /// <summary>
        /// Each element is elementLength hex characters read after the two-character count; for
        /// example a count of 02 with length 8 reads characters 6 to 13 and 14 to 21.
        /// </summary>
        private void ListParser(int elementLength)
        {
            // The count is decoded again on each pass; a count of 00 leaves an empty list, not
            // null.
            this.Items = new List<byte[]>();

            for (int i = 0; i < this.input.Substring(4, 2).EncodeStringByte(); i++)
            {
                this.Items.Add(this.input.Substring(i * elementLength + 6, elementLength).EncodeStringByteToList().ToArray());
            }
        }

        /// <summary>
        /// Example: "0001" "80" "20" "04" "11223344" gives TagType "80", IDBitCount 32, and an ID
        /// byte count of 4, so eight characters are read from index 10.
        /// </summary>
        private void CardTagParser()
        {
            this.TagType = this.input.Substring(4, 2);
            this.IDBitCount = this.input.Substring(6, 2).EncodeStringByte();
            int cnt = this.input.Substring(8, 2).EncodeStringByte() * 2;
            // The ID is kept as hex text, not as bytes.
            this.ID = this.input.Substring(10, cnt);
        }

        public Twn4_DataType Type { get; private set; }
        /// <summary>
        /// Only the property that matches Type is filled; every other result property keeps its
        /// default.
        /// </summary>
        public List<byte[]> Items { get; private set; }
        public byte[] Value { get; private set; }
        public string TagType { get; private set; }
        public byte IDBitCount { get; private set; }
        public string ID { get; private set; }
        public DESFireFileSettings FileSettings { get; private set; }
        public DESFireMasterKeySettings KeySettings { get; private set; }
        public ISO7816ExchangeAPDUReturnType ISO7816ExchangeAPDUReturnType { get; private set; }
        public RFTagTypesReturnType RFTagTypesReturnType { get; private set; }
        public ICLASSGetPACBitsReturnType ICLASSGetPACBitsReturnType { get; private set; }
        public SYSGetVersionStringReturnType SYSGetVersionStringReturnType { get; private set; }

    }
}
