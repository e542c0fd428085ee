/*
 * Tests the bytes the HLX message classes build and the parsing of a panel's answer. Each message
 * is built for panel 3 with the two-byte Auth code. Frame checks the header and checksum of what
 * GetMessage(0) yields, so the tests read the message data from byte 11 on. Chained messages
 * (communication download, firmware upgrade, file download) are walked with PopLinkedMessage in
 * sending order, and CheckResponse shows which panel command answers a step.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The HLX message layer: what HlxNetwork sends to an alarm panel and reads back. The HLX
    /// message classes are licensed components, so these tests begin behind the check in a
    /// design-time licence context.
    /// </summary>
    public class HlxMessageTests
    {
        private sealed class DesignTimeContext : LicenseContext
        {
            public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
        }

        /// <summary>
        /// Each message's data begins with these two bytes, as the assertions on bytes 11 and 12
        /// show.
        /// </summary>
        private static readonly byte[] Auth = { 0x12, 0x34 };

        public HlxMessageTests()
        {
            LicenseManager.CurrentContext = new DesignTimeContext();
        }

        /// <summary>
        /// The frame HlxNetwork sends: fixed addressing, message number 0, checksum.
        /// </summary>
        private static byte[] Frame(BaseHlxMessage msg)
        {
            byte[] frame = msg.GetMessage(0);
            // The length byte counts the command byte plus the data.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 1, 1, 1, 81, 0, (byte)(msg.Data.Length + 1), (byte)msg.Command }, frame.Take(11));
            // The checksum is the low byte of the sum of every byte after the 0x55 preamble, up to
            // the checksum itself.
            Assert.Equal((byte)frame.Skip(4).Take(frame.Length - 5).Sum(b => b), frame[frame.Length - 1]);
            return frame;
        }

        [Fact]
        public void CommunicationDownloadSendsDialStringsThenGprsThenGlobalSettings()
        {
            var panel = new HLX40PanelInfo { ID = 3, AuthCode = Auth };
            panel.commInfo.tCentralStationPhones[0] = "0521*9";
            panel.commInfo.tAccountCodes[1] = "12#4";
            var msg = new FullCommunicationDownloadMessage(3, Auth, panel);

            byte[] numbers = Frame(msg.PopLinkedMessage());
            // Two digits a byte with the first digit in the low nibble; * is A, # is C, F pads.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x50, 0x12, 0x9A, 0xFF }, numbers.Skip(11).Take(6));
            // The second account code lies 20 bytes into the data: "12" packs as 0x21 and "#4" as
            // 0x4C.
            Assert.Equal(new byte[] { 0x21, 0x4C }, numbers.Skip(11 + 20).Take(2));
            Assert.IsType<GPRSSettingsDownloadMessage>(msg.PopLinkedMessage());
            Assert.IsType<GlobalCommunicationSettingsDownloadMessage>(msg.PopLinkedMessage());
            Assert.False(msg.HasMessages);
        }

        [Fact]
        public void RemoteArmOfPartitionBecomesActivationBytes()
        {
            var msg = new SystemStatusRemotePcActivationMessage(3, Auth, eRemoteActivationType.Arm, 7, 2);

            Assert.Equal(new byte[] { 0x12, 0x34, (byte)eRemoteActivationType.Arm, 7, 2 }, Frame(msg).Skip(11).Take(5));
            Assert.True(msg.CheckResponse(eHlxCommands.ResponseFromPanelToManagementSoftware));
        }

        [Fact]
        public void SetTimeSendsMinuteHourDayOfYearAndYear()
        {
            var msg = new SystemStatusDownloadMessage(3, Auth, new DateTime(2024, 9, 17, 10, 30, 45));

            // 17 September 2024 is day 261 of a leap year (244 + 17), 0x0105, sent low byte first;
            // the seconds are not sent and the year is sent as 24.
            Assert.Equal(new byte[] { 0x12, 0x34, 30, 10, 0x05, 0x01, 24 }, Frame(msg).Skip(11).Take(7));
        }

        [Fact]
        public void FirmwareBecomesStartBlocksEndAndStepsOnEachAnswer()
        {
            byte[] firmware = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();
            var msg = new FullFirmwareUpgradeMessage(3, Auth, firmware, 4);

            // Ten bytes in blocks of four make three blocks (4 + 4 + 2), which sit between the
            // start and end messages in a chain of six.
            Assert.Equal(6, msg.TotalMessageCount);
            var start = Assert.IsType<StartFirmwareUpgradeMessage>(msg.PopLinkedMessage());
            // The start data ends with the block count, 3 here.
            Assert.Equal(new byte[] { 0x12, 0x34, 4, 0, 3 }, start.Data.Take(5));
            Assert.True(msg.CheckResponse(eHlxCommands.ResponseFromPanelToManagementSoftware));
            foreach (int block in new[] { 1, 2, 3 })
            {
                var data = Assert.IsType<DownloadBlockFirmwareMessage>(msg.PopLinkedMessage());
                Assert.Equal(new byte[] { 0, (byte)block }, data.Data.Take(2));
                // Each block's data starts with its number in two bytes, high byte first; the last
                // block carries only the 2 bytes left.
                Assert.Equal(firmware.Skip((block - 1) * 4).Take(4), data.Data.Skip(2));
            }
            // A refused block is sent again before the rest of the chain.
            msg.RepeatMessage(1);
            Assert.Equal(new byte[] { 0, 2 }, msg.PopLinkedMessage().Data.Take(2));
            Assert.IsType<EndFirmwareUpdateMessage>(msg.PopLinkedMessage());
            Assert.Equal(1, msg.MessageNumber);
            // The last message of the chain is not answered by the panel's response command.
            Assert.False(msg.PopLinkedMessage().CheckResponse(eHlxCommands.ResponseFromPanelToManagementSoftware));
        }

        [Fact]
        public void AnImageOfWholeBlocksAnnouncesAsManyBlocksAsItSends()
        {
            byte[] image = Enumerable.Range(0, 8).Select(i => (byte)i).ToArray();

            // Two blocks of 4: the last block announced is block 2.
            var firmware = new FullFirmwareUpgradeMessage(3, Auth, image, 4);
            // Eight bytes make exactly two blocks, so no empty third block is counted.
            Assert.Equal(new byte[] { 0x12, 0x34, 4, 0, 2 }, firmware.PopLinkedMessage().Data.Take(5));
            var file = new FullDownloadFileMessage(3, Auth, image, 4, 1);
            Assert.Equal(new byte[] { 0x12, 0x34, 4, 0, 2, 1 }, file.PopLinkedMessage().Data);
        }

        [Fact]
        public void PanelAnswerIsFoundAndMalformedAnswerRefused()
        {
            byte[] answer = Frame(new SystemStatusRequestMessage(3, Auth));
            var buffer = new ByteBuffer();

            // The two bytes before the frame are skipped; a lone 0x55 does not start a frame.
            Assert.Equal(0, buffer.CheckAnswer(new byte[] { 0x00, 0x55 }.Concat(answer).ToArray(), false, 0));
            Assert.Equal(answer, buffer.GetArray(0, answer.Length));

            // Only the checksum is spoiled, so the refusal comes from the checksum check.
            answer[answer.Length - 1] ^= 0xFF;
            Assert.Equal(-1, new ByteBuffer().CheckAnswer(answer, false, 0));
        }
    }
}
