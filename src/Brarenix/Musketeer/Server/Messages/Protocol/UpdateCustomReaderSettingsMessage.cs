/*
 * Builds a custom reader-format command. Its 63-byte payload is a three-byte header followed by
 * one 10-byte block per rule, so six rules fill it exactly.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateCustomReaderSettingsMessage : BaseAcProtocolMessage
    {
        public UpdateCustomReaderSettingsMessage(int id, int netid, int pnlid, int rdrnum, int bitnum, eAuxTypeReaderFormat format, ReaderRuleDataInfo[] rules, bool primary)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_reader_conf_custom;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Data = new byte[63];
            // Only the low three bits of the reader number are kept, and a non-primary reader adds
            // 0x10, so secondary reader 2 gives 0x12.
            Data[0] = (byte)((rdrnum & 0x7) + (primary ? 0 : 0x10));
            Data[1] = (byte)bitnum;
            Data[2] = (byte)rules.Length;

            for (int i = 0, k = 0; i < rules.Length; i++, k += 10)
            {
                Data[3 + k] = (byte)rules[i].eRuleType;
                // Each rule block holds the rule type and the shared format, then the rule's own
                // bytes from offset 2 of the block.
                Data[3 + k + 1] = (byte)format;

                for (int j = 0; j < rules[i].wByte.Length; j++)
                    Data[3 + k + 2 + j] = rules[i].wByte[j];
            }
        }
    }
}
