/*
 * Asks a panel for its firmware version with an empty payload, expecting rspPanelFirmwareVersion
 * in reply. The constructor only stores its flags on the message; none of them changes the bytes
 * sent.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class RequestFirmwareMessage : BaseAc825ProtocolMessage, IRequestFirmwareMessage
    {
        public static readonly int numOfBytesWithFirmware = 149;
        public static readonly int numOfBytesBootloaderOnly = 54;
        public static readonly int numOfBytesOldFirmware = 69;

		public bool SaveCounter { get; private set; }
        public bool NewPanelInitilize { get; private set; }
        public bool AfterFirmwareUpgrade { get; private set; }
        public bool Manual { get; private set; }

        public bool OnConnect { get; private set; }

        /// <summary>
        /// InitPanelMessage sends this with savecounter, afterfw, manual and newPanelInitilize all
        /// true and onConnect left false.
        /// </summary>
        public RequestFirmwareMessage(int id, int netid, int pnlid, bool savecounter, bool afterfw, bool manual = false,bool newPanelInitilize=false, bool onConnect = false)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdRequestFirmwareVersion;
            this.ExpectedResponse = AC215Commands.rspPanelFirmwareVersion;
            // BaseTicket is also set by InitPanelMessage and StartBootloaderProgramMessage.
            this.BaseTicket = true;

            this.SaveCounter = savecounter;
            this.AfterFirmwareUpgrade = afterfw;
            this.Manual = manual;
            this.Data = new byte[0];
            this.NewPanelInitilize = newPanelInitilize;
            this.OnConnect = onConnect;
        }
    }
}
