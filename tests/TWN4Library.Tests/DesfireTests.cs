/*
 * Drives DESFire commands through ReaderStandIn.Run against the reader's one card and checks the
 * card state they leave behind. It covers applications and key settings, authentication and key
 * changes, file creation and settings, data and value files with commit and abort, and card-level
 * commands: version, UID, free memory, format and random ID. Each test starts a new ReaderStandIn,
 * so no card state carries over between tests. Most tests first create and select an application,
 * because the file and key commands act on the selected one.
 */
using System;
using System.Linq;
using System.Text;
using TWN4Library.Twn4_Api_Lib;
using Xunit;
using static TWN4Library.Twn4_Api_Lib.Twn4_FunctionFormater;

namespace TWN4Library.Tests
{
    public class DesfireTests
    {
        private const Twn4_Desfire_CryptoEnv ENV = Twn4_Desfire_CryptoEnv.CRYPTO_ENV0;
        private const Twn4_Desfire_CommSet PLAIN = Twn4_Desfire_CommSet.PLAIN;
        /// <summary>
        /// Two AES keys with FreeCreateDelete off and change-key rights 0x0E; ApplicationsAndKeys
        /// reads these exact values back.
        /// </summary>
        private static readonly DESFireMasterKeySettings KEYS = new DESFireMasterKeySettings(new DESFireKeySettings(true, true, false, true, 0x0E), 2, Twn4_Desfire_KeyType.TYPE_AES);

        /// <summary>
        /// Both steps are asserted, so later commands in a test are known to act on this
        /// application.
        /// </summary>
        private static void CreateAndSelect(ReaderStandIn reader, uint aid)
        {
            Assert.True(reader.Run(CreateApplication(ENV, aid, KEYS)).Success);
            Assert.True(reader.Run(SelectApplication(ENV, aid)).Success);
        }

        /// <summary>
        /// Plain communication, access rights 0x1234 and limited credit enabled, with the limits
        /// the caller gives.
        /// </summary>
        private static DESFireFileSettings ValueFile(int lower, int upper, int limitedCredit)
        {
            return new DESFireFileSettings(Twn4_Desfire_FileType.VALUE_FILE, PLAIN, 0x1234, new DESFireValueFileSettings(lower, upper, limitedCredit, true));
        }

        [Fact]
        public void ApplicationsAndKeys()
        {
            using (var reader = new ReaderStandIn())
            {
                CreateAndSelect(reader, 0x010203);
                // The AID 0x010203 comes back as four bytes, lowest byte first: 03 02 01 00.
                Assert.Equal(new byte[] { 0x03, 0x02, 0x01, 0x00 }, Assert.Single(reader.Run(GetApplicationIDs(ENV, 10)).Items));

                DESFireMasterKeySettings read = reader.Run(GetKeySettings(ENV)).KeySettings;
                Assert.Equal((true, true, false, true, 0x0E, 2u, Twn4_Desfire_KeyType.TYPE_AES),
                    (read.KeySetting.AllowChangeMasterKey, read.KeySetting.FreeDirectoryList, read.KeySetting.FreeCreateDelete, read.KeySetting.ConfigurationChangeable, (int)read.KeySetting.ChangeKeyAccessRights, read.NumberOfKeys, read.KeyType));
                var changed = new DESFireMasterKeySettings(new DESFireKeySettings(false, false, true, false, 0x03), 2, Twn4_Desfire_KeyType.TYPE_AES);
                Assert.True(reader.Run(ChangeKeySettings(ENV, changed)).Success);
                read = reader.Run(GetKeySettings(ENV)).KeySettings;
                // Only three of the changed settings are checked after ChangeKeySettings.
                Assert.Equal((false, true, 0x03), (read.KeySetting.AllowChangeMasterKey, read.KeySetting.FreeCreateDelete, (int)read.KeySetting.ChangeKeyAccessRights));

                // A new application's keys are all zero, so key 1 authenticates with 16 zero bytes
                // and not with the bytes 1 to 16.
                byte[] zero = new byte[16];
                byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
                Assert.True(reader.Run(Authenticate(ENV, 1, zero, Twn4_Desfire_KeyType.TYPE_AES, Twn4_Desfire_AuthMode.EV1)).Success);
                Assert.False(reader.Run(Authenticate(ENV, 1, key, Twn4_Desfire_KeyType.TYPE_AES, Twn4_Desfire_AuthMode.EV1)).Success);
                // ChangeKey succeeds only when the old key given matches the current one. Here
                // that is zero, not key; the 5 is then read back as the key version.
                Assert.False(reader.Run(ChangeKey(ENV, 1, key, key, 5, changed)).Success);
                Assert.True(reader.Run(ChangeKey(ENV, 1, zero, key, 5, changed)).Success);
                Assert.True(reader.Run(Authenticate(ENV, 1, key, Twn4_Desfire_KeyType.TYPE_AES, Twn4_Desfire_AuthMode.EV1)).Success);
                Assert.Equal(new byte[] { 5 }, reader.Run(GetKeyVersion(ENV, 1)).Value);
                Assert.True(reader.Run(SetDefaultKey(ENV, key, 1)).Success);

                Assert.True(reader.Run(SelectApplication(ENV, 0)).Success);
                // Application 0 is selected before the delete; afterwards the ID list is empty and
                // selecting 0x010203 fails.
                Assert.True(reader.Run(DeleteApplication(ENV, 0x010203)).Success);
                Assert.Empty(reader.Run(GetApplicationIDs(ENV, 10)).Items);
                Assert.False(reader.Run(SelectApplication(ENV, 0x010203)).Success);
            }
        }

        [Fact]
        public void FilesKeepTheirSettingsAndData()
        {
            using (var reader = new ReaderStandIn())
            {
                CreateAndSelect(reader, 0x000001);
                // A 32-byte standard data file with access rights 0xEE12.
                var dataFile = new DESFireFileSettings(Twn4_Desfire_FileType.STD_DATA_FILE, PLAIN, 0xEE12, new DESFireDataFileSettings(32));
                Assert.True(reader.Run(CreateDataFile(ENV, 1, dataFile)).Success);
                Assert.True(reader.Run(CreateValueFile(ENV, 2, ValueFile(-10, 100, 5))).Success);
                // File IDs come back as one-byte items in creation order.
                Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 2 } }, reader.Run(GetFileIDs(ENV, 10)).Items);

                DESFireFileSettings read = reader.Run(GetFileSettings(ENV, 1)).FileSettings;
                Assert.Equal((Twn4_Desfire_FileType.STD_DATA_FILE, PLAIN, (ushort)0xEE12, 32u), (read.FileType, read.CommSet, read.AccessRights, read.DataFileSettings.FileSize));
                DESFireValueFileSettings value = reader.Run(GetFileSettings(ENV, 2)).FileSettings.ValueFileSettings;
                Assert.Equal((-10, 100, 5, true), (value.LowerLimit, value.UpperLimit, value.LimitedCreditValue, value.LimitedCreditEnabled));

                byte[] text = Encoding.ASCII.GetBytes("hello");
                // Five bytes at offset 4 fill bytes 4 to 8, and reading 5 bytes from offset 4
                // returns them.
                Assert.True(reader.Run(WriteData(ENV, 1, 4, text, PLAIN)).Success);
                Assert.Equal(text, reader.Run(ReadData(ENV, 1, 4, 5, PLAIN)).Value);
                // Offset 30 plus 5 bytes reaches 35, past the 32-byte size, so the write is
                // refused.
                Assert.False(reader.Run(WriteData(ENV, 1, 30, text, PLAIN)).Success);

                // 0xEE12 matches the rights the file had before; afterwards GetFileSettings shows
                // FULLY_ENC and 0x3456.
                Assert.True(reader.Run(ChangeFileSettings(ENV, 1, Twn4_Desfire_CommSet.FULLY_ENC, 0xEE12, 0x3456)).Success);
                read = reader.Run(GetFileSettings(ENV, 1)).FileSettings;
                Assert.Equal((Twn4_Desfire_CommSet.FULLY_ENC, (ushort)0x3456), (read.CommSet, read.AccessRights));

                // After the delete only file 2 is listed.
                Assert.True(reader.Run(DeleteFile(ENV, 1)).Success);
                Assert.Equal(new[] { new byte[] { 2 } }, reader.Run(GetFileIDs(ENV, 10)).Items);
            }
        }

        [Fact]
        public void ValuesCountAfterCommitAndKeepLimits()
        {
            using (var reader = new ReaderStandIn())
            {
                CreateAndSelect(reader, 0x000001);
                // Limits 0 to 100 with a limited-credit value of 20.
                Assert.True(reader.Run(CreateValueFile(ENV, 1, ValueFile(0, 100, 20))).Success);
                // The value is decoded from the first four bytes of the GetValue reply.
                Func<int> value = () => BitConverter.ToInt32(reader.Run(GetValue(ENV, 1, PLAIN)).Value, 0);

                // A credit is pending until commit: the value stays 0 until CommitTransaction,
                // then reads 50.
                Assert.True(reader.Run(Credit(ENV, 1, 50, PLAIN)).Success);
                Assert.Equal(0, value());
                Assert.True(reader.Run(CommitTransaction(ENV)).Success);
                Assert.Equal(50, value());
                // AbortTransaction discards the pending debit of 20, so the value stays 50.
                Assert.True(reader.Run(Debit(ENV, 1, 20, PLAIN)).Success);
                Assert.True(reader.Run(AbortTransaction(ENV)).Success);
                Assert.Equal(50, value());

                // A debit of 60 from 50 would go below the lower limit 0, and a credit of 60 would
                // reach 110, above 100; both are refused.
                Assert.False(reader.Run(Debit(ENV, 1, 60, PLAIN)).Success);
                Assert.False(reader.Run(Credit(ENV, 1, 60, PLAIN)).Success);
                // With a limited-credit value of 20, 30 is refused and 10 accepted, giving 60
                // after commit.
                Assert.False(reader.Run(LimitedCredit(ENV, 1, 30, PLAIN)).Success);
                Assert.True(reader.Run(LimitedCredit(ENV, 1, 10, PLAIN)).Success);
                Assert.True(reader.Run(CommitTransaction(ENV)).Success);
                Assert.Equal(60, value());
            }
        }

        [Fact]
        public void CardVersionUIDMemoryAndFormat()
        {
            using (var reader = new ReaderStandIn())
            {
                byte[] uid = { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
                byte[] version = reader.Run(GetVersion(ENV)).Value;
                Assert.Equal(34, version.Length);
                // BitConverter.ToString joins the bytes with dashes, so Contains checks that the
                // UID appears as one contiguous run inside the version bytes.
                Assert.Contains(BitConverter.ToString(uid), BitConverter.ToString(version));
                Assert.Equal(uid, reader.Run(GetCardUID(ENV, 10)).Value);

                // Free memory is read from the first two bytes of the FreeMem reply.
                Func<int> free = () => BitConverter.ToUInt16(reader.Run(FreeMem(ENV)).Value, 0);
                int before = free();
                CreateAndSelect(reader, 0x000001);
                // Creating a 64-byte backup file must lower the free memory.
                Assert.True(reader.Run(CreateDataFile(ENV, 1, new DESFireFileSettings(Twn4_Desfire_FileType.BACKUP_DATA_FILE, PLAIN, 0, new DESFireDataFileSettings(64)))).Success);
                Assert.True(free() < before);

                // Formatting removes every application and gives free memory back to its starting
                // value.
                Assert.True(reader.Run(FormatCard(ENV)).Success);
                Assert.Empty(reader.Run(GetApplicationIDs(ENV, 10)).Items);
                Assert.Equal(before, free());
                CreateAndSelect(reader, 0x000002);
                // After DisableFormatCard, FormatCard fails and the one application stays.
                Assert.True(reader.Run(DisableFormatCard(ENV)).Success);
                Assert.False(reader.Run(FormatCard(ENV)).Success);
                Assert.Single(reader.Run(GetApplicationIDs(ENV, 10)).Items);

                Assert.True(reader.Run(SetATS(ENV, new byte[] { 0x06, 0x75, 0x77, 0x81, 0x02, 0x80 })).Success);
                // With random ID on, SearchTag's ID is 8 hex characters instead of the 14 of the
                // fixed 7-byte UID.
                Assert.True(reader.Run(EnableRandomID(ENV)).Success);
                Twn4_Data tag = reader.Run(SearchTag(10));
                Assert.Equal(8, tag.ID.Length);
            }
        }
    }
}
