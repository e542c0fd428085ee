/*
 * Asks an extension for its firmware version and checks the answer against an expected version
 * string. HEXFileVersionCorrect stays false until HEXFileVersionsCompare is called with the reply
 * bytes.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RequestVersionOfHEXFile805Extension : BaseAc825ProtocolMessage
    {
        private string tFirmwareVersion;
        private bool bHEXFileVersionCorrect;
        internal bool HEXFileVersionCorrect
        {
            get { return bHEXFileVersionCorrect; }
        }

        public RequestVersionOfHEXFile805Extension(int id, int netid, int pnlid, string firmwareVersion) : base(id, netid, pnlid)
        {
            Command = AC215Commands.REQUEST_VERSION;
            ExpectedResponse = AC215Commands.RESPONSE_VERSION;
            tFirmwareVersion = firmwareVersion;
            Data = new byte[0];
        }

        public void HEXFileVersionsCompare(byte[] vers)
        {
            var s = "";
            try
            {
                var lstBytes = new List<byte>();
                // Every 0x00 and 0xFF byte is dropped before ASCII decoding, wherever it occurs
                // and not only as trailing padding.
                for (int i = 0; i < vers.Length; i++)
                {
                    if (vers[i] == 0 || vers[i] == 0xFF)
                        continue;
                    lstBytes.Add(vers[i]);
                }
                s = System.Text.Encoding.ASCII.GetString(lstBytes.ToArray());
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex, true);
            }
            // This comparison runs even after a logged exception. String == is an ordinal,
            // case-sensitive comparison.
            bHEXFileVersionCorrect = (s == tFirmwareVersion);
        }
    }
}
