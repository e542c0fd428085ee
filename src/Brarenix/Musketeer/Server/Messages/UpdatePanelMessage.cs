/*
 * Carries changed panel info, and takes its ID from the info's hardware id.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages
{
    public sealed class UpdatePanelMessage : PanelMessage
    {
        public BasePanelInfo Info { get; private set; }

        /// <summary>
        /// A null info throws in the base call.
        /// </summary>
        public UpdatePanelMessage(BasePanelInfo info)
            : base(info.IdHardware)
        {
            Info = info;
        }
    }
}
