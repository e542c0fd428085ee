/*
 * Firmware-programming linked message whose GetProgramIndex returns its readonly
 * totalFirmwareMessages count.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace FirmwareProgramming
{
    internal sealed class PanelRestartMessage : LinkedMessage, IFirmwareProgrammingMessage
    {
        readonly int totalFirmwareMessages;

        internal int GetProgramIndex()
        {
            return totalFirmwareMessages;
        }
    }
}
