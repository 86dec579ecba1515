/*
 * Checks that DESFire key and file settings survive a round trip through their ToString text and
 * the string constructors. It also checks that the hex helpers parse valid input and reject bad
 * characters.
 */
using System;
using TWN4Library.Twn4_Api_Lib;
using Xunit;

namespace TWN4Library.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void KeySettingsReadBackAsWritten()
        {
            var keys = new DESFireKeySettings(true, false, false, false, 0x0E);
            // The two opposite flag patterns make sure each flag is checked both set and clear.
            var read = new DESFireKeySettings(keys.ToString());
            Assert.Equal((true, false, false, false, 0x0E), (read.AllowChangeMasterKey, read.FreeDirectoryList, read.FreeCreateDelete, read.ConfigurationChangeable, (int)read.ChangeKeyAccessRights));
            read = new DESFireKeySettings(new DESFireKeySettings(false, true, true, true, 0x00).ToString());
            Assert.Equal((false, true, true, true, 0x00), (read.AllowChangeMasterKey, read.FreeDirectoryList, read.FreeCreateDelete, read.ConfigurationChangeable, (int)read.ChangeKeyAccessRights));

            // The master key and file settings constructors are given "0001" followed by the
            // ToString text, the form these tests read back correctly.
            var master = new DESFireMasterKeySettings("0001" + new DESFireMasterKeySettings(keys, 3, Twn4_Desfire_KeyType.TYPE_3K3DES).ToString());
            Assert.Equal((0x0E, 3u, Twn4_Desfire_KeyType.TYPE_3K3DES), ((int)master.KeySetting.ChangeKeyAccessRights, master.NumberOfKeys, master.KeyType));
        }

        [Fact]
        public void FileSettingsReadBackAsWritten()
        {
            var data = new DESFireFileSettings("0001" + new DESFireFileSettings(Twn4_Desfire_FileType.BACKUP_DATA_FILE, Twn4_Desfire_CommSet.PLAIN_MACED, 0x1234, new DESFireDataFileSettings(300)));
            Assert.Equal((Twn4_Desfire_FileType.BACKUP_DATA_FILE, Twn4_Desfire_CommSet.PLAIN_MACED, (ushort)0x1234, 300u), (data.FileType, data.CommSet, data.AccessRights, data.DataFileSettings.FileSize));

            // A negative lower limit, -5, must survive the round trip.
            var value = new DESFireFileSettings("0001" + new DESFireFileSettings(Twn4_Desfire_FileType.VALUE_FILE, Twn4_Desfire_CommSet.FULLY_ENC, 0, new DESFireValueFileSettings(-5, 1000, 7, true))).ValueFileSettings;
            Assert.Equal((-5, 1000, 7, true), (value.LowerLimit, value.UpperLimit, value.LimitedCreditValue, value.LimitedCreditEnabled));

            var record = new DESFireFileSettings("0001" + new DESFireFileSettings(Twn4_Desfire_FileType.CYCLIC_RECORD_FILE, Twn4_Desfire_CommSet.PLAIN, 0, new DESFireRecordFileSettings(16, 10, 4))).RecordFileSettings;
            Assert.Equal((16u, 10u, 4u), (record.RecordSize, record.MaxNuberOfRecords, record.CurrentNumberOfRecords));
        }

        [Fact]
        public void HexHelpersParseAndRejectBadCharacters()
        {
            // Lowercase hex is accepted: "a0" gives 0xA0.
            Assert.Equal(0xA0, "a0".EncodeStringByte());
            // Two hex digits make each byte, kept in order: "3F04" gives 3F then 04.
            Assert.Equal(new byte[] { 0x3F, 0x04 }, "3F04".EncodeStringByteToList());
            // Assert.Throws requires exactly Exception, not a subclass, for the non-hex "G".
            Assert.Throws<Exception>(() => "0G".EncodeStringByte());
        }
    }
}
