/*
 * Builds the linked messages that fully reconfigure one reader. The reader configuration update
 * always goes first. When it reports NeedRules, custom reader settings messages follow for each
 * reader format, with rules sent six at a time because one settings message holds six rule
 * records.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class FullUpdateReaderMessage : LinkedMessage
    {
        public FullUpdateReaderMessage(int id, int netid, int pnlid, ReaderInfo rdr)
            : base(id, netid, pnlid)
        {
            this.Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.slFullUpdateReaderMessage);

            UpdateReaderConfigurationsMessage urcm = new UpdateReaderConfigurationsMessage(id, netid, pnlid, rdr);
            this.lstLinkedMessages.Add(urcm);

            if (urcm.NeedRules)
            {
                for (int u = 0; u < rdr.ReaderFormats.Length; u++)
                {
                    // A format with no rules still gets one message, with zero bits, AuxIn1 and an
                    // empty rule list.
                    if (rdr.ReaderFormats[u].Rules != null && rdr.ReaderFormats[u].Rules.Length > 0)
                        for (int w = 0; w < rdr.ReaderFormats[u].Rules.Length; w += 6)
                        {                            
                            // For 14 rules the chunks start at 0, 6 and 12 and hold 6, 6 and 2
                            // rules. The reader number is passed zero-based, and only the first
                            // format is marked primary.
                            this.lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, 
                                rdr.ReaderFormats[u].wNumberOfBytes, rdr.ReaderFormats[u].eAuxType, rdr.ReaderFormats[u].Rules.Skip(w).Take(w + 6 <= rdr.ReaderFormats[u].Rules.Length ? 6 : rdr.ReaderFormats[u].Rules.Length - w).ToArray(), u == 0));
                        }
                    else this.lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1, 0, eAuxTypeReaderFormat.AuxIn1, new ReaderRuleDataInfo[0], u == 0));
                }
            }
        }
    }
}
