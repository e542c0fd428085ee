/*
 * Builds the SEARCH_NEW_EXTENSIONS command with an empty payload, expecting ACK. The four context
 * flags have private setters; the constructor sets each of them to false and no member here
 * changes them.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Utilized by the data access layer.")]
    internal class SearchExtensionManualMessage : BaseAc825ProtocolMessage
    {
        public bool SaveCounter { get; private set; }
        public bool NewPanelInitilize { get; private set; }
        public bool AfterFirmwareUpgrade { get; private set; }
        public bool Manual { get; private set; }

        public SearchExtensionManualMessage(int iID, int iNetID, int iPanelID) : base(iID, iNetID, iPanelID)
        {
            Command = AC215Commands.SEARCH_NEW_EXTENSIONS;
            ExpectedResponse = AC215Commands.ACK;
            BaseTicket = true;
            Data = new byte[0];
            SaveCounter = false;
            AfterFirmwareUpgrade = false;
            Manual = false;
            NewPanelInitilize = false;
        }
    }
}
