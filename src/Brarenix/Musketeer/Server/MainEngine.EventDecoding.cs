using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// The first steps of SendEvent: an uploaded panel event (bytes 0-4 its time, 5 its type, 6 its
    /// sub-type, 7 its source) made into the event the rest of the engine works on.
    /// </summary>
    internal sealed partial class MainEngine
    {
        /// <summary>
        /// The event an upload carries. A configuration-mode event the network already made
        /// (predef_evnt) is taken as it is, with its location, type and time; any other upload
        /// gets a new event with the location its source names, its type and its time.
        /// </summary>
        /// <returns>The event, or null when the upload is too short to be an event.</returns>
        private EventPanelInfo TransformToEventPanelInfo(IPanel pnl, byte[] evnt, EventPanelInfo predef_evnt)
        {
            if (evnt == null || evnt.Length < 8)
            {
                RILCommonDebug.DBG("Event data too short from panel " + pnl.BaseInfo.tDesc);
                return null;
            }

            if (predef_evnt != null && EventPanelInfo.IsConfigurationModeEvent(predef_evnt.iEventType))
                return predef_evnt;

            EventPanelInfo eventArgs = new EventPanelInfo();
            DB.Instance.EventLocation(evnt[7], pnl.BaseInfo, ref eventArgs);
            eventArgs.iEventType = evnt[5];
            eventArgs.dtEventReal = EventDate(evnt, pnl.BaseInfo);
            return eventArgs;
        }

        /// <summary>
        /// What every event takes from its panel and its upload, whatever its category: the panel
        /// and network, the sub-type and source, and the time of the upload.
        /// </summary>
        private EventPanelInfo NormalizeEventArgsByEventCategory(IPanel pnl, byte[] evnt, EventPanelInfo eventArgs)
        {
            eventArgs.IdPanel = pnl.BaseInfo.ID;
            eventArgs.IdNetwork = pnl.BaseInfo.IdNetwork;
            eventArgs.iEventSubType = evnt[6];
            eventArgs.iEventSource = evnt[7];
            eventArgs.dtEventUpload = DateTime.Now;
            return eventArgs;
        }

        /// <summary>
        /// The panel's number of an event: its 2 or 3 bytes, most significant first (0 for none).
        /// </summary>
        internal static int EventNumber(byte[] evntNum)
        {
            int num = 0;
            foreach (byte b in evntNum ?? new byte[0])
                num = (num << 8) | b;
            return num;
        }

        /// <summary>
        /// The meter that counts the panel's events: the panel's name (empty: the event is not
        /// counted).
        /// </summary>
        private string MonitorType(IPanel pnl, EventPanelInfo eventArgs)
        {
            return pnl.BaseInfo.tDesc ?? string.Empty;
        }
    }
}
