/*
 * Checks reader commands outside DESFire through ReaderStandIn.Run. It covers tag search with and
 * without a card, and peripheral commands that answer with no data. It also covers the version
 * string, parameters, a round trip of tag types, APDU and TDX exchange, and PAC bits. The card
 * string passed to ReaderStandIn decides what the reader sees in its field.
 */
using TWN4Library.Twn4_Api_Lib;
using Xunit;
using static TWN4Library.Twn4_Api_Lib.Twn4_FunctionFormater;

namespace TWN4Library.Tests
{
    public class ReaderCommandTests
    {
        [Fact]
        public void SearchTagFindsCardAndFailsOnEmptyField()
        {
            using (var reader = new ReaderStandIn())
            {
                Twn4_Data tag = reader.Run(SearchTag(10));
                // The default card string gives tag type "80" and a 7-byte ID, so IDBitCount is 7
                // × 8 = 56 and ID is the 14-character hex string.
                Assert.Equal(("80", 56, "04A1B2C3D4E5F6"), (tag.TagType, (int)tag.IDBitCount, tag.ID));
            }
            // An empty card string leaves the field empty, so the search fails.
            using (var reader = new ReaderStandIn(""))
            {
                Assert.False(reader.Run(SearchTag(10)).Success);
            }
        }

        [Fact]
        public void BeepLedsAndGPIOsTakeVoidReply()
        {
            using (var reader = new ReaderStandIn())
            {
                foreach (var func in new[]
                {
                    Beep(80, Twn4_Periph_Beep_Frequency.BEEP_FREQUENCY_LOW, 200, 100),
                    GPIOConfigureOutputs(Twn4_Periph_Bits.ALL_LEDS, Twn4_Periph_PullUpDown.PULL_UP, Twn4_Periph_OutputType.PUSH_PULL),
                    GPIOSetBits(Twn4_Periph_Bits.GREEN_LED),
                    GPIOClearBits(Twn4_Periph_Bits.RED_LED),
                })
                {
                    // Each command gives data of type VOID rather than failing.
                    Assert.Equal(Twn4_DataType.VOID, reader.Run(func).Type);
                }
            }
        }

        [Fact]
        public void VersionStringAndParameters()
        {
            using (var reader = new ReaderStandIn())
            {
                Assert.Equal("Reader stand-in 1.00", reader.Run(GetVersionString(64)).SYSGetVersionStringReturnType.Version);
                Assert.True(reader.Run(SetParameters(new byte[] { 0x01, 0x01, 0x05 })).Success);
            }
        }

        [Fact]
        public void GetTagTypesGivesBackWhatSetTagTypesSet()
        {
            using (var reader = new ReaderStandIn())
            {
                // LF types are given first and HF types second, and GetTagTypes returns them in
                // the same fields.
                Assert.Equal(Twn4_DataType.VOID, reader.Run(SetTagTypes(0x0000000F, 0x00000003)).Type);
                RFTagTypesReturnType types = reader.Run(GetTagTypes()).RFTagTypesReturnType;
                Assert.Equal((0x0000000Fu, 0x00000003u), (types.LFTagTypes, types.HFTagTypes));
            }
        }

        [Fact]
        public void ExchangeAPDUAndTDXGiveResponseAndStatusWord()
        {
            using (var reader = new ReaderStandIn())
            {
                byte[] uid = { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
                // The reply is split into RXData and a separate status word: here the card UID and
                // 0x9000.
                var apdu = reader.Run(ExchangeAPDU(0, new byte[] { 0xFF, 0xCA, 0x00, 0x00 }, new byte[0], 256)).ISO7816ExchangeAPDUReturnType;
                Assert.Equal(uid, apdu.RXData);
                Assert.Equal(0x9000, apdu.StatusWord);

                // A different command gives empty data and status word 0x6D00.
                apdu = reader.Run(ExchangeAPDU(0, new byte[] { 0x00, 0xB0, 0x00, 0x00 }, new byte[] { 0x10 }, 256)).ISO7816ExchangeAPDUReturnType;
                Assert.Empty(apdu.RXData);
                Assert.Equal(0x6D00, apdu.StatusWord);

                // TDX gives the raw reply with the two status word bytes appended: the 7 UID bytes
                // plus 90 00 make 9 bytes.
                Assert.Equal(new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x90, 0x00 }, reader.Run(TDX(new byte[] { 0xFF, 0xCA, 0x00, 0x00, 0x00 }, 64)).Value);
            }
        }

        [Fact]
        public void GetPACBitsGivesBitCountAndPAC()
        {
            // The last two fields of this card string come back as PACBitCnt 26 and the four PAC
            // bytes.
            using (var reader = new ReaderStandIn("86 0102030405060708 26 02A4C2F1"))
            {
                ICLASSGetPACBitsReturnType pac = reader.Run(GetPACBits(16)).ICLASSGetPACBitsReturnType;
                Assert.Equal(26, pac.PACBitCnt);
                Assert.Equal(new byte[] { 0x02, 0xA4, 0xC2, 0xF1 }, pac.PAC);
            }
        }
    }
}
