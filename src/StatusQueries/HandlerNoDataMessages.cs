/*
 * Defines AC825 frames: two status queries (0xD1 and 0xD0) that expect 0xC9 and send no payload, a
 * plain frame that adds nothing, and an echo test. The echo test sends an empty payload. Its
 * CheckResponse method takes the bytes the panel returns and drops every 0 and 255. It then
 * decodes the remaining bytes as ASCII and records whether the result equals the stored test
 * string; GetIsMatch returns that result.
 */
using System.Collections.Generic;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace StatusQueries
{
    internal class PanelStatusQueryMessage : BaseAc825ProtocolMessage
    {
        public PanelStatusQueryMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands) 0xD1;
            ExpectedResponse = (AC215Commands) 0xC9;
            Data = new byte[0];
        }
    }
}

namespace ExtendedQueries
{
    internal class ExtendedStatusQueryMessage : BaseAc825ProtocolMessage
    {
        public ExtendedStatusQueryMessage(int address, int ticket, int frameType)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands) 0xD0;
            ExpectedResponse = (AC215Commands) 0xC9;
            Data = new byte[0];
        }
    }
}

namespace PlainCommands
{
    internal sealed class PlainProtocolMessage : BaseAc825ProtocolMessage
    {
    }
}

namespace EchoTest
{
    internal sealed class EchoTestMessage : BaseAc825ProtocolMessage
    {
        private readonly string _testString;
        private bool _isEchoOk;

        internal bool GetIsMatch()
        {
            return _isEchoOk;
        }

        public EchoTestMessage(int address, int ticket, int frameType, string testString)
            : base(address, ticket, frameType)
        {
            Command = (AC215Commands) 0x10;
            ExpectedResponse = (AC215Commands) 0x91;
            _testString = testString;
            Data = new byte[0];
        }

        public void CheckResponse(byte[] readMemoryData)
        {
            // When this check reports enabled, the method returns early, and the previous match
            // result stays as it was.
            if (Resources.CryptoHelper.IsEnabled(1268))
            {
                return;
            }
            var data = "";
            try
            {
                var hdrForbiddenCharList = new List<byte>();
                foreach (byte item in readMemoryData) //ensure no forbidden chars
                {
                    if ((item != 0 && item != 255))
                    {
                        hdrForbiddenCharList.Add(item);
                    }
                }

                // For example, the bytes 0x41, 0x00, 0x42 and 0xFF decode to "AB".
                data = System.Text.Encoding.ASCII.GetString(hdrForbiddenCharList.ToArray());
            }
            catch
            {
            }
            // An exception, such as one from null input, leaves data at its initial value before
            // this comparison.
            _isEchoOk = data == _testString;
        }
    }
}
