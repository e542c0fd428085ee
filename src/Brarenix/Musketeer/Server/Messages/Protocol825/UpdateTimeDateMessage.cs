/*
 * Builds the set-clock command. The payload is not made in the constructor but on the first read
 * of Data, from local time shifted by the offset given. Automatic exposes the flag passed in.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	internal sealed class UpdateTimeDateMessage : BaseAc825ProtocolMessage, IUpdateTimeDateMessage
	{
        readonly TimeSpan tsDiff;
        private readonly bool bAutomatic;

        public UpdateTimeDateMessage(int id, int netid, int pnlid,TimeSpan ts = default(TimeSpan),bool automatic = true) : 
            base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_TIME;
            ExpectedResponse = AC215Commands._RPY;
            tsDiff = ts;
            bAutomatic = automatic;            
        }

        public sealed override byte[] Data
        {
            get
            {
                // The payload is built once and cached in the base property, so repeated reads or
                // resends carry the same moment. Its seven bytes are year minus 2000, month, day
                // of week with Sunday as 0, day, hour, minute and second.
                if (base.Data == null)
                {
                    var now = DateTime.Now + tsDiff;
                    Data = new[]
                    {
                        (byte) (now.Year - 2000),
                        (byte) (now.Month),
                        (byte) (now.DayOfWeek),
                        (byte) (now.Day),
                        (byte) (now.Hour),
                        (byte) (now.Minute),
                        (byte) (now.Second)
                    };
                }
                return base.Data;
            }
        }

        public bool Automatic { get { return bAutomatic; } }
    }
}
