using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A class for updating reader propeties of only one reader
    /// </summary>
    internal sealed class FullUpdateReaderMessage : LinkedMessage
    {
        #region Constructors

        /// <summary>
        /// Create message for updating reader properties
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="rdr">Reader properties info</param>
        /// <param name="paneltype">The panel type - this is neccessary in the case of updating a relay reader</param>
        public FullUpdateReaderMessage(int id, int netid, int pnlid, ReaderInfo rdr, eACType paneltype) :
            base(id, netid, pnlid)
        {
            Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.eFullUpdateReaderMessage);
            UpdateReaderConfigurationsMessage mssg = new UpdateReaderConfigurationsMessage(id, netid, pnlid, rdr, paneltype);
            lstLinkedMessages.Add(mssg);
            // Rule messages are sent only when the configuration message reports NeedRules.
            if (mssg.NeedRules)
                for (int i = 0; i < rdr.ReaderFormats.Length; i++)
                    if (rdr.ReaderFormats[i].Rules != null && rdr.ReaderFormats[i].Rules.Length > 0)
                        for (int x = 0; x < rdr.ReaderFormats[i].Rules.Length; x += 6)
                            lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1,
                                rdr.ReaderFormats[i].wNumberOfBytes, rdr.ReaderFormats[i].eAuxType,
                                rdr.ReaderFormats[i].Rules.Skip(x).Take(x + 6 <= rdr.ReaderFormats[i].Rules.Length ? 6 : rdr.ReaderFormats[i].Rules.Length - x).ToArray(), i == 0));
                    else
                        lstLinkedMessages.Add(new UpdateCustomReaderSettingsMessage(0, netid, pnlid, rdr.wReader - 1,
                            0, 0, new ReaderRuleDataInfo[0], i == 0));
        }

        #endregion
    }
}
