/*
 * Carries panel info plus a counters flag, and takes its ID from the info's hardware id.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages
{
    public sealed class InsertPanelMessage : PanelMessage
    {
        public BasePanelInfo Info { get; private set; }
        public bool GetCounters { get; private set; }

        /// <summary>
        /// A null info throws when the base call reads IdHardware.
        /// </summary>
        public InsertPanelMessage(BasePanelInfo info, bool getcounters)
            : base(info.IdHardware)
        {
            Info = info;
            GetCounters = getcounters;
        }
    }
}
