/*
 * Builds the custom reader settings payload, a 3-byte header followed by up to six 10-byte rule
 * records, and writes it as hex to the debug log.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateCustomReaderSettingsMessage : BaseAc825ProtocolMessage
    {
        public UpdateCustomReaderSettingsMessage(int id, int netid, int pnlid, int rdrnum, int bitnum, eAuxTypeReaderFormat format, ReaderRuleDataInfo[] rules, bool primary)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetCustomReaderConfigs;
            this.ExpectedResponse = AC215Commands.rspCustomReaderConfigsResult;
            this.Data = new byte[3 + 6 * 10];
            
            // The low nibble holds the zero-based reader number and 0x10 marks a non-primary
            // format, so reader 2 non-primary gives 0x12.
            this.Data[0] = (byte)((rdrnum & 0xF) + (primary ? 0 : 0x10));

            this.Data[1] = (byte)bitnum;

            this.Data[2] = (byte)rules.Length;
            // Each record is rule type, format, then the rule's bytes. wByte must fit in the
            // record's remaining eight bytes, and at most six rules fit the 63-byte array, which
            // is why FullUpdateReaderMessage sends rules in groups of six.
            for (int i = 0, j = 0; i < rules.Length; i++, j += 10)
            {
                this.Data[3 + j] = (byte)rules[i].eRuleType;
                this.Data[3 + j + 1] = (byte)format;
                for (int k = 0; k < rules[i].wByte.Length; k++)
                {
                    this.Data[3 + j + 2 + k] = rules[i].wByte[k];
                }
            }
            RILCommonDebug.DBG(Data.Aggregate("", (cur, b) => cur + b.ToString("X2") + " "));
        }
    }
}
