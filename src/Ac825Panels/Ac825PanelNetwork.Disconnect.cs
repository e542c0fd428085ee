/*
 * Marks panels disconnected only after a counter, shared across calls and raised once per
 * 825-hardware panel, exceeds three; restoring zeroes that counter and sets the network and
 * qualifying panels online.
 */
using System.Threading;
using AccessControlNetworks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Ac825Panels
{
    internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
    {
        private const byte StatusDisconnected = 4;
        private const byte StatusOnline = 1;

        protected override void SetNetworkDisconnected()
        {
            foreach (var v in GetPanelsById().Values)
            {
                // Checked before this panel's increment: with two 825 panels, calls one and two
                // raise the count to 4, so only the third call marks panels.
                if (disconnectedPanelCount > 3)
                {
                    v.Info.wStatus = StatusDisconnected;
                }
                if (v.Info.IdHardware == Ac825PanelInfo.IdHardware825)
                {
                    Interlocked.Increment(ref disconnectedPanelCount);
                }
            }
        }

        private void RestorePanelsOnline()
        {
            Interlocked.Exchange(ref disconnectedPanelCount, 0);

            Info.wStatus = StatusOnline;

            foreach (var v in GetPanelsById().Values)
            {
                // Disabled panels or those without bootloader data keep their current status.
                if (v.Info.bEnabled && v.Info.tBootloader != null && v.Info.tBootloader.Length > 0)
                {
                    v.Info.wStatus = StatusOnline;
                }
            }
        }

        internal override void ClearPanelsMessages()
        {
            foreach (var v in GetPanelsById().Values)
            {
                v.ResetPanelState(false);
            }
        }
    }
}
