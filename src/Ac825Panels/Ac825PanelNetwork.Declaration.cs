namespace Ac825Panels {
    internal sealed partial class Ac825PanelNetwork: AccessControlNetworks.PanelNetworkBase<Brarenix.Musketeer.Server.Messages.Protocol825.BaseAc825ProtocolMessage, Brarenix.Musketeer.Shared.ACEntities.Ac825NetworkInfo, Ac825Panels.Ac825PanelController, Brarenix.Musketeer.Shared.ACEntities.BasePanelInfo, Brarenix.Musketeer.Server.Ac825ByteBuffer> {
    }
}
