using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The AC-215 message layer: what Network sends to a panel and reads back.
    /// </summary>
    public class Ac215MessageTests
    {
        /// <summary>
        /// Frames a message as Network does: the door type stamped, the network's message number
        /// as the version byte.
        /// </summary>
        private static byte[] Frame(BaseAcProtocolMessage msg, byte num)
        {
            msg.PanelType = PanelType.TwoDoors;
            return msg.GetMessage(num);
        }

        private static void AssertCrc(byte[] frame)
        {
            ushort crc = BaseProtocolMessage.GetCRC(frame, 4, frame.Length - 6);
            Assert.Equal(crc >> 8, frame[frame.Length - 2]);
            Assert.Equal(crc & 255, frame[frame.Length - 1]);
        }

        [Fact]
        public void HolidayDownloadBecomesItsFrame()
        {
            var holidays = new[]
            {
                new HolidayInfo { dtDate = new DateTime(2025, 3, 9) },
                new HolidayInfo { dtDate = new DateTime(2024, 12, 25), bEvery = true }
            };
            byte[] frame = Frame(new UpdateHolidaysMessage(0, 1, 4, holidays), 7);

            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, (byte)PanelType.TwoDoors, 4, 1, 1, 7, 129 }, frame.Take(10));
            Assert.Equal((byte)AC215Commands.AC215_MSGcmd_set_holidays, frame[10]);
            // 2025-03-09: year bits 4-6 above the day, month and year low nibble in the next byte.
            Assert.Equal(new byte[] { 0x29, 0x39, 0xF9, 0xC0, 0xFF, 0xFF }, frame.Skip(11).Take(6));
            Assert.Equal(128 + 13, frame.Length);
            AssertCrc(frame);
        }

        [Fact]
        public void UserDownloadPacksPinAndDates()
        {
            var employee = new EmployeeInfo
            {
                iEmpSlot = 300,
                tCodePIN = "1029",
                dtStartDate = new DateTime(2024, 5, 6, 7, 8, 0),
                dtStopDate = new DateTime(2030, 1, 2, 3, 4, 0),
                bValidDate = true,
                IdTZReader = new byte[] { 1, 2 }
            };
            var msg = new UpdateUserPropertiesMessage(0, 1, 4, new[] { new UserInfo(employee, 4) }.ToList());

            Assert.Equal(36, msg.Data.Length);
            Assert.Equal(new byte[] { 0x01, 0x2C }, msg.Data.Take(2));
            // Zeros are sent as A, and the PIN is padded with 0.
            Assert.Equal(new byte[] { 0x1A, 0x29, 0x00, 0x00 }, msg.Data.Skip(2).Take(4));
            Assert.Equal(new byte[] { 0x26, 0x58 }, msg.Data.Skip(6).Take(2));
            Assert.Equal(new byte[] { 0x22, 0x1E }, msg.Data.Skip(8).Take(2));
            Assert.Equal(new BaseEntityInfo[] { employee }, msg.Infos);
        }

        [Fact]
        public void OutputManualSetsOperationAndTimer()
        {
            var info = new ManualOperaionInfo { arrId = new[] { 2, 16 }, iType = 3, dtTime = new DateTime(2000, 1, 1, 0, 4, 30) };
            var msg = new OutputManualMessage(0, 1, 4, info);
            byte[] frame = Frame(msg, 1);

            Assert.Equal((byte)AC215Commands.eOutputManualCommand, frame[10]);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 3, 0, 4, 30 }, msg.Data.Take(8));
            Assert.Equal(new byte[] { 3, 0, 4, 30 }, msg.Data.Skip(60));
            Assert.True(msg.CanBeExpirated);
            Assert.Throws<IndexOutOfRangeException>(() => new OutputManualMessage(0, 1, 4, new ManualOperaionInfo { arrId = new[] { 17 } }));
        }

        [Fact]
        public void SetTimeSendsTheClockWithItsOffset()
        {
            var msg = new UpdateTimeDateMessage(0, 1, 4, TimeSpan.FromHours(2));
            DateTime expected = DateTime.Now.AddHours(2);
            byte[] frame = Frame(msg, 1);

            Assert.Equal((byte)AC215Commands.AC215_MSGcmd_set_time_date, frame[10]);
            Assert.Equal(new[] { (byte)(expected.Year - 2000), (byte)expected.Month, (byte)expected.DayOfWeek, (byte)expected.Day, (byte)expected.Hour },
                frame.Skip(11).Take(5));
            Assert.True(msg.Automatic);
        }

        [Fact]
        public void FirmwareHexBecomesBootloaderBlocksAndClosingBlock()
        {
            string hex = string.Join("\r\n", Enumerable.Range(0, 9).Select(i =>
                ":10" + (i * 16).ToString("X4") + "00" + string.Concat(Enumerable.Repeat(i.ToString("X2"), 16)) + "FF")) + "\r\n:00000001FF\r\n";
            var msg = new FirmwareProgrammingMessage(0, 1, 4, hex);

            Assert.Equal(4, msg.TotalMessageCount);
            Assert.IsType<StartBootloaderProgramMessage>(msg.PopLinkedMessage());
            var first = Assert.IsType<DownloadDataBlockMessage>(msg.PopLinkedMessage());
            // The address of the first line, one checksum per line, then 16 data bytes a line.
            Assert.Equal(new byte[] { 0x80, 0, 0x00, 0x00, 0, 16, 32, 48 }, first.Data.Take(8));
            Assert.Equal(Enumerable.Repeat((byte)7, 16), first.Data.Skip(12 + 7 * 16).Take(16));
            var second = Assert.IsType<DownloadDataBlockMessage>(msg.PopLinkedMessage());
            Assert.Equal(new byte[] { 0x00, 0x80 }, second.Data.Skip(2).Take(2));
            Assert.Equal(1, msg.MessageNumber);
            Assert.Equal(new byte[12], Assert.IsType<DownloadDataBlockMessage>(msg.PopLinkedMessage()).Data);
            Assert.False(msg.HasMessages);
            Assert.Null(msg.PopLinkedMessage());
        }

        [Fact]
        public void PanelAnswerIsFoundAndMalformedAnswerRefused()
        {
            var buffer = new ByteBuffer();
            byte[] answer = Frame(new UpdateHolidaysMessage(0, 1, 4, new HolidayInfo[0]), 9);
            byte[] noise = { 0x12, 0xFF };

            Assert.Equal(-1, buffer.CheckAnswer(noise.Concat(answer.Take(8)).ToArray(), true, 9));
            Assert.Equal(0, buffer.CheckAnswer(answer.Skip(8).ToArray(), true, 9));
            Assert.Equal((byte)AC215Commands.AC215_MSGcmd_set_holidays, buffer[10]);

            byte[] corrupt = (byte[])answer.Clone();
            corrupt[12] ^= 0x01;
            Assert.Equal(-1, new ByteBuffer().CheckAnswer(corrupt, true, 9));
            Assert.Equal(-1, new ByteBuffer().CheckAnswer(answer, true, 8));
        }
    }
}
