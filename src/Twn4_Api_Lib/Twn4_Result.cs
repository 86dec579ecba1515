/*
 * Decides from the status text and data type whether a reply succeeded.
 */
namespace TWN4Library.Twn4_Api_Lib
{
    public class Twn4_Result
    {
        public Twn4_Result(string result, Twn4_DataType type)
        {
            switch (type)
            {
                case Twn4_DataType.VOID:
                case Twn4_DataType.VALUE:
                case Twn4_DataType.LIST:
                case Twn4_DataType.SUCCESS:
                case Twn4_DataType.CARD_TAG:
                case Twn4_DataType.FILE_SETTINGS:
                case Twn4_DataType.KEY_SETTINGS:
                case Twn4_DataType.ISO7816_ExchangeAPDU_RETURN_TYPE:
                case Twn4_DataType.RF_TagTypes_RETURN_TYPE:
                case Twn4_DataType.ICLASS_GetPACBits_RETURN_TYPE:
                    // Only the exact text "0001" counts as success; an empty or shorter status is
                    // false.
                    this.Success = result == "0001";
                    break;
                // A version-string reply counts as a success whatever its status text.
                case Twn4_DataType.SYS_GetVersionString_RETURN_TYPE:
                    this.Success = true;
                    break;
            }
        }

        /// <summary>
        /// A type not named in the switch leaves this at its default, false.
        /// </summary>
        public bool Success { get; private set; }
    }
}
