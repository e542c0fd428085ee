/*
 * Reads AC825 panel details from incoming data and sets panel state from them. AC825_MCU_Type
 * decodes an MCU type byte only when the firmware version is new enough, and stores it on the
 * panel info. ExtensionStatus updates the stored panel's status and saves it, and re-initialises
 * the panel when the extension is active. GetRetries chooses a retry count for each outgoing
 * message.
 */
using System;

namespace Brarenix.Musketeer.Server;

internal sealed partial class Ac825Network : AcNetworkBase<Messages.Protocol825.BaseAc825ProtocolMessage, Shared.ACEntities.Ac825NetworkInfo, Ac825Panel, Shared.ACEntities.BasePanelInfo, Ac825ByteBuffer>
{
    private Shared.ACEntities.MCU_Type_AC825 AC825_MCU_Type(Shared.ACEntities.BasePanelInfo info, byte byte32)
    {
        try
        {
            // Example: "ac825v2_09_45" becomes "20945" and parses to 20945, which passes the check
            // below. A string that fails to parse leaves 0, which gives NotReported.
            var versionString = info.tFirmware.Replace("ac825v", "").Replace("_", "");
            var versionNumber = 0;
            int.TryParse(versionString, out versionNumber);
            if (versionNumber < 20945)
            {
                return Shared.ACEntities.MCU_Type_AC825.NotReported;
            }

            // A byte that is not a defined member is stored as NotReported, and the raw value is
            // reported as an unsuitable MCU type.
            if (!Enum.IsDefined(typeof(Shared.ACEntities.MCU_Type_AC825), (int)byte32))
            {
                ((Shared.ACEntities.Ac825PanelInfo)info).MCU_Type = Shared.ACEntities.MCU_Type_AC825.NotReported;
                NetworkBase.ReceivingUnsuitablePanelInformationMessages(info, NetworkBase.eWrongUploadDataType.MCU_Type, byte32.ToString(), "", 0);
            }
            else
            {
                ((Shared.ACEntities.Ac825PanelInfo)info).MCU_Type = (Shared.ACEntities.MCU_Type_AC825)byte32;
            }

            return ((Shared.ACEntities.Ac825PanelInfo)info).MCU_Type;
        }
        catch (Exception e)
        {
            // Any exception in the block is logged, and the method then returns NotReported.
            Shared.RILShared.RILCommonDebug.ErrorLog(e, true);
        }
        return Shared.ACEntities.MCU_Type_AC825.NotReported;
    }

    private void ExtensionStatus(Ac825Panel tmpPanel, bool bActive)
    {
        // Panels whose ID is not above zero are left unchanged.
        if (tmpPanel.Info.ID > 0)
        {
            dctPanels[tmpPanel.Info.IdHardware].Info.wStatus = (byte)(bActive ? Shared.ACEntities.Panel_Status.Running : Shared.ACEntities.Panel_Status.AC825ExtensionNeedUpgrade);

            if (bActive)
            {
                dctPanels[tmpPanel.Info.IdHardware].Info.bEnabled = true;
                dctPanels[tmpPanel.Info.IdHardware].SetSkipAfterFirmwareUpdate();
                DB.Instance.UpdatePanelStatus(tmpPanel.Info);
                InitPanel(dctPanels[tmpPanel.Info.IdHardware]);
            }
            else
                DB.Instance.UpdatePanelStatus(tmpPanel.Info);
        }
    }

    /// <summary>
    /// Returns 3 for heartbeats, for time announces when FastCommand is set, and for the
    /// CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD panel id. All other messages get 10.
    /// </summary>
    protected override int GetRetries(Messages.Protocol825.BaseAc825ProtocolMessage msg) => !(msg.Command != Shared.ACEntities.AC215Commands.ecHeartBeat && (msg.Command != Shared.ACEntities.AC215Commands.ecTimeAnnounce || !FastCommand) && msg.PanelId != CONFIGURATION_MODE_TIMEOUT_ON_NO_SD_CARD) ? 3 : 10;
}
