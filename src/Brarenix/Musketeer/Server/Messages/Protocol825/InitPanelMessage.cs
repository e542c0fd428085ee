/*
 * Assembles, in a fixed order, the linked messages that initialise a panel. An extension panel
 * gets only the special requests message. Any other panel first gets a firmware request, then
 * special requests, then a time and date update with a zero offset. The configuration mode message
 * is appended last, and only when the engine has configuration mode enabled.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class InitPanelMessage : LinkedMessage, IInitPanelMessage
    {
        public InitPanelMessage(int id, int netid, int pnlid, bool erasealldata, PanelType pnltype, BasePanelInfo pi)
            : base(id, netid, pnlid)
        {
            this.Priority = MessagesPriority.LinkedMessagePriority(eLinkedMessages.slInitPanelMessage);
            this.BaseTicket = true;

            ConfigurationModeAC825Message cm = new ConfigurationModeAC825Message(0, netid, Ac825PanelInfo.IdHardware825, true);
            SendSpecialRequestsMessage ssr = new SendSpecialRequestsMessage(0, netid, pi.IdHardware, erasealldata, pnltype);
            RequestFirmwareMessage rfm = new RequestFirmwareMessage(0, netid, Ac825PanelInfo.IdHardware825, true, true, true, true, false);
            // The configuration mode message's priority is set one above the special requests
            // message's, even when it is not added.
            cm.Priority = (short)(ssr.Priority + 1);
            
            if (pi is PanelExt825Info)
            {
                this.lstLinkedMessages.Add(ssr);
            }
            else
            {
                this.lstLinkedMessages.Add(rfm);
                this.lstLinkedMessages.Add(ssr);
                this.lstLinkedMessages.Add(new UpdateTimeDateMessage(0, netid, Ac825PanelInfo.IdHardware825, new TimeSpan(), true));
            }

            if (MainEngine.Instance.ConfigurationModeEnable) 
                this.lstLinkedMessages.Add(cm);
        }
    }
}
