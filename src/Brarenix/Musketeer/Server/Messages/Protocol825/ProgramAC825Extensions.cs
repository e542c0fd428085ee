/*
 * Builds the PROGRAM_AC825_EXTENSIONS command for one extension, expecting a
 * PROGRAM_AC825_EXTENSION reply. ExtensionHardwareId keeps the extension number that was sent.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class ProgramAC825Extensions : BaseAc825ProtocolMessage
    {
        private int _extId;
        public int ExtensionHardwareId { get { return _extId; } }

        public ProgramAC825Extensions(int id, int netid, int pnlid, bool bDoublePanel, int extId) : base(id, netid, pnlid)
        {
            Command = AC215Commands.PROGRAM_AC825_EXTENSIONS;
            ExpectedResponse = AC215Commands.PROGRAM_AC825_EXTENSION;
            // A double panel is addressed as AC_825; otherwise the panel is addressed as AC_425.
            PanelType = bDoublePanel ? Protocol.PanelType.AC_825 : Protocol.PanelType.AC_425;
            Data = new byte[1]; //1th (byte) is extension # from 1 to 8/10
            // The cast keeps only the low eight bits of extId, while ExtensionHardwareId keeps the
            // full int.
            Data[0] = (byte)extId;
            _extId = extId;
        }
    }
}
