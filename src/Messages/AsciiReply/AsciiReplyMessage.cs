/*
 * Sends a reader-mode message with an empty payload and checks the reply against expected text.
 * The constructor sets the command, the expected reply code and the text to match. ParseReply
 * drops every 0 and 255 byte, decodes the rest as ASCII and records whether the result equals the
 * expected text, which IsMatched returns. ParseReply changes nothing when
 * Resources.CryptoHelper.IsEnabled(1296) is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using adRiJK5GPiGP4n8FGu2;

namespace Messages.AsciiReply
{
    [LicenseProvider(typeof (LicenseKeyProvider))]
    internal sealed class AsciiReplyMessage : BaseAc825ProtocolMessage
    {
        private string _expectedText;
        private bool _isMatched;

        internal bool IsMatched()
        {
            return _isMatched;
        }

        public AsciiReplyMessage(int networkId, int panelId, int sequence, string expectedText) : base(networkId, panelId, sequence)
        {
            Command = AC215Commands.ReaderModeMessage;
            ExpectedResponse = AC215Commands.ReaderModeMessageReply;
            _expectedText = expectedText;
            Data = new byte[0];
        }

        public void ParseReply(byte[] reply)
        {
            if (!Resources.CryptoHelper.IsEnabled(1296))
            {
                var text = "";
                try
                {
                    var list = new List<byte>();
                    // For example, the reply {0x4F, 0x00, 0x4B, 0xFF} keeps 0x4F and 0x4B, which
                    // decode to "OK".
                    for (var i = 0; i < reply.Length; i++)
                    {
                        if (reply[i] != 0 && reply[i] != 255)
                        {
                            list.Add(reply[i]);
                        }
                    }

                    text = Encoding.ASCII.GetString(list.ToArray());
                }
                catch (Exception ex)
                {
                    // A null reply throws on reply.Length and lands here, so text keeps its
                    // initial empty value.
                    RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(98634),
                        Resources.CryptoHelper.LookupString(98682), 57);
                }

                // The comparison also runs after a caught exception, so a failed parse is compared
                // using the empty text.
                _isMatched = (text == _expectedText);
            }
        }
    }
}
