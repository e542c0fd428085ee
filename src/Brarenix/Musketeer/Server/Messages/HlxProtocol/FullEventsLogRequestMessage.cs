/*
 * Splits an events-log read into paged EventsLogRequestMessage requests numbered from 0. Pooling
 * is stored on this message and passed to each page.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    internal sealed class FullEventsLogRequestMessage : HlxLinkedMessage
    {
        public FullEventsLogRequestMessage(int netid, byte[] authcode, int eventsnum, bool pooling)
            : base(netid, authcode)
        {
            Command = eHlxCommands.MSG_HLX_EVENTSLOGREQ;
            Data = new byte[0];
            Pooling = pooling;
            // At most 250 events are requested.
            if (eventsnum > 250)
            {
                eventsnum = 250;
            }
            // The page count is eventsnum divided by 31, rounded up. For example, 250 gives 8
            // pages plus 1 for the remainder of 2, so 9 pages numbered 0 to 8. Zero or negative
            // input queues no pages.
            var times = (byte)((eventsnum / 31) + ((eventsnum % 31) > 0 ? 1 : 0));
            for (byte i = 0; i < times; i++)
            {
                AddMessage(new EventsLogRequestMessage(netid, authcode, i, pooling));
            }
        }
    }
}
