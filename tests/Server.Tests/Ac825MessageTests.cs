using System;
using System.Linq;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;
using BaseProtocolMessage = Brarenix.Musketeer.Server.Messages.Protocol.BaseProtocolMessage;
using PanelType = Brarenix.Musketeer.Server.Messages.Protocol.PanelType;
using PanelTypeAC825 = Brarenix.Musketeer.Server.Messages.Protocol.PanelTypeAC825;

namespace Server.Tests
{
    /// <summary>
    /// The AC-825 message layer: the frames Ac825Network sends to a panel and the answers it reads.
    /// </summary>
    public class Ac825MessageTests
    {
        /// <summary>
        /// A run ticket as a panel hands it out; its code (sum of the bytes, low 8 bits) is 0x88.
        /// </summary>
        private static byte[] RunTicket()
        {
            return Enumerable.Range(1, 16).Select(b => (byte)b).ToArray();
        }

        private static void AssertCrc(byte[] frame)
        {
            ushort crc = BaseProtocolMessage.GetCRC(frame, 4, frame.Length - 6);
            Assert.Equal(crc >> 8, frame[frame.Length - 2]);
            Assert.Equal(crc & 255, frame[frame.Length - 1]);
        }

        [Fact]
        public void UserDownloadBecomesItsFrame()
        {
            var employee = new EmployeeInfo
            {
                iEmpSlot = 300,
                tCodePIN = "1052",
                dtStartDate = new DateTime(2025, 3, 14, 8, 30, 0),
                dtStopDate = new DateTime(2026, 12, 31, 18, 0, 0),
                bValidDate = true,
                IdTZReader = new byte[] { 1, 2 },
                iAntipassbackImmunity = 1
            };
            // As Ac825Network stamps a message of the main panel before it sends it.
            var msg = new UpdateUserPropertiesMessage(0, 1, new UserInfo(employee, 1), 1)
            {
                Ticket = RunTicket(), PanelType = PanelType.AC_825, PanelTypeAC825 = PanelTypeAC825.AC825
            };
            byte[] frame = msg.GetMessage(0x21);

            Assert.Equal(41 + 13, frame.Length);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 41, 1, 0x88, 3, 0, 0x21, 0x3E }, frame.Take(11));
            // Slot 300, PIN 1052 with 0 sent as A, start 2025-03-14 and stop 2026-12-31 (year bits
            // 4-6 above the day, month and year low nibble), no output group, no flags, time zones.
            Assert.Equal(new byte[] { 0, 0x00, 0x01, 0x2C, 0x1A, 0x52, 0x00, 0x00, 0x2E, 0x39, 0x3F, 0xCA, 0, 0, 0, 1, 2 },
                frame.Skip(11).Take(17));
            // Counter with the new-counter bit, start 08:30, stop 18:00.
            Assert.Equal(new byte[] { 0x80, 0x00, 8, 30, 18, 0 }, frame.Skip(11 + 25).Take(6));
            // No duress PIN.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0 }, frame.Skip(11 + 33).Take(5));
            AssertCrc(frame);
        }

        [Fact]
        public void OutputManualToExtensionBecomesItsCommand()
        {
            var info = new ManualOperaionInfo { arrId = new[] { 2, 5 }, iType = 3, dtTime = new DateTime(2000, 1, 1, 4, 1, 30) };
            var msg = new OutputManualMessage(0, 1, 2, info)
            {
                Ticket = RunTicket(), PanelType = PanelType.AC_425, PanelTypeAC825 = PanelTypeAC825.Ext825_D805
            };
            byte[] frame = msg.GetMessage(5);

            // Extension 2, a single-door D805: type 2 with the extension bit.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 129, 2, 0x88, 0x12, 0, 5, 0x22 }, frame.Take(11));
            // Outputs 2 and 5: operation 3 for 1 min 30 s; the hour is not sent, other outputs 0.
            var expected = new byte[129];
            new byte[] { 3, 0, 1, 30 }.CopyTo(expected, 4);
            new byte[] { 3, 0, 1, 30 }.CopyTo(expected, 16);
            Assert.Equal(expected, frame.Skip(11).Take(129));
            AssertCrc(frame);
        }

        [Fact]
        public void SetTimeSendsNowPlusOffset()
        {
            var offset = new TimeSpan(1, 2, 0, 0);
            var msg = new UpdateTimeDateMessage(0, 1, 1, offset) { PanelType = PanelType.AC_825 };
            DateTime before = DateTime.Now + offset;
            byte[] frame = msg.GetMessage(9);
            DateTime after = DateTime.Now + offset;

            Func<DateTime, byte[]> bytes = t => new[]
                { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.DayOfWeek, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
            // No run ticket: the base key, code 0.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 7, 1, 0, 3, 0, 9, 0x02 }, frame.Take(11));
            byte[] sent = frame.Skip(11).Take(7).ToArray();
            Assert.True(sent.SequenceEqual(bytes(before)) || sent.SequenceEqual(bytes(after)), BitConverter.ToString(sent));
            Assert.Equal(7 + 13, frame.Length);
            AssertCrc(frame);
        }

        [Fact]
        public void FirmwareHexBecomesLinkedChain()
        {
            // Nine 16-byte records from 0x1000, line k holding (k+1)*(i+1), then the end record.
            const string hex =
                ":101000000102030405060708090A0B0C0D0E0F1058\r\n" +
                ":10101000020406080A0C0E10121416181A1C1E20C0\r\n" +
                ":101020000306090C0F1215181B1E2124272A2D3028\r\n" +
                ":1010300004080C1014181C2024282C3034383C4090\r\n" +
                ":10104000050A0F14191E23282D32373C41464B50F8\r\n" +
                ":10105000060C12181E242A30363C42484E545A6060\r\n" +
                ":10106000070E151C232A31383F464D545B626970C8\r\n" +
                ":101070000810182028303840485058606870788030\r\n" +
                ":1010800009121B242D363F48515A636C757E879098\r\n" +
                ":00000001FF\r\n";
            var chain = new FirmwareProgrammingMessage(0, 1, hex, 1);
            Assert.Equal(4, chain.MessageNumber);

            // As Ac825Network sends each part: no run ticket yet, so the base key.
            Func<byte[]> next = () =>
            {
                BaseAc825ProtocolMessage part = chain.PopLinkedMessage();
                part.Ticket = BaseAc825ProtocolMessage.GenerateBaseKey();
                part.PanelType = PanelType.AC_825;
                byte[] frame = part.GetMessage(1);
                AssertCrc(frame);
                return frame;
            };

            byte[] start = next();
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 0, 1, 0, 3, 0, 1, 0x03, }, start.Take(11));
            Assert.Equal(3, chain.MessageNumber);

            // Prefix 0800, address of the first line, sum of each line, then the 8 lines' data.
            byte[] block1 = next();
            Assert.Equal(new byte[] { 141, 1, 0, 3, 0, 1, 0x0C, 0x80, 0x08, 0x00, 0x10, 0x00, 0x88, 0x10, 0x98, 0x20, 0xA8, 0x30, 0xB8, 0x40 },
                block1.Skip(4).Take(20));
            Assert.Equal(Enumerable.Range(0, 128).Select(n => (byte)((n / 16 + 1) * (n % 16 + 1))), block1.Skip(24).Take(128));
            Assert.Equal(2, chain.MessageNumber);

            // The ninth line alone; the rest of the block stays 0.
            byte[] block2 = next();
            Assert.Equal(new byte[] { 0x80, 0x08, 0x00, 0x10, 0x80, 0xC8, 0, 0, 0, 0, 0, 0, 0 }, block2.Skip(11).Take(13));
            Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)(9 * i)).Concat(new byte[112]), block2.Skip(24).Take(128));
            Assert.Equal(1, chain.MessageNumber);

            byte[] close = next();
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 12, 1, 0, 3, 0, 1, 0x0C }, close.Take(11));
            Assert.Equal(new byte[12], close.Skip(11).Take(12));
            Assert.False(chain.HasMessages);
            Assert.Null(chain.PopLinkedMessage());
        }

        [Fact]
        public void FullUploadFromADateSendsItsDayAndMonth()
        {
            var msg = new FullUploadMessage(0, 1, new DateTime(2025, 3, 14), 1);

            // The day with the year's upper bits, then the year's low bits with the month.
            Assert.Equal(new byte[] { 0x3E, 0x19, 0, 0, 0 }, msg.Data);
        }

        [Fact]
        public void PanelAnswerIsFoundAndBadCrcRefused()
        {
            byte[] ticket = RunTicket();
            // Panel 1 answers the network's command number 0x42 with its users status (0x8C):
            // one user, slot 300, counter 5 with the counter bit; the 7 other records empty.
            var frame = new byte[40 + 13];
            new byte[] { 0xFF, 0xFF, 0xFF, 0x55, 40, 1, 0x88, 3, 0, 0x42, 0x8C, 0x00, 0x01, 0x2C, 0x80, 0x05 }.CopyTo(frame, 0);
            ushort crc = BaseProtocolMessage.GetCRC(frame, 4, frame.Length - 6);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;

            // As Ac825Network.Received calls it on the connection it opened, after some line noise.
            var buff = new Ac825ByteBuffer { IsMainBuffer = true };
            int pos = buff.CheckAnswer(new byte[] { 0x00, 0x13 }.Concat(frame).ToArray(), !buff.AnswerRequired, 0x42, ticket, 1);

            Assert.Equal(0, pos);
            Assert.False(buff.bEventByffer);
            Assert.Equal(0x8C, buff[pos + 10]);
            Assert.Equal(0x42, buff[pos + 9]);
            Assert.Equal(new byte[] { 0x00, 0x01, 0x2C, 0x80, 0x05 }, buff.GetArray(pos + 11, 5));

            frame[frame.Length - 1] ^= 0x01;
            Assert.Equal(-1, buff.CheckAnswer(frame, !buff.AnswerRequired, 0x42, ticket, 1));
        }
    }
}
