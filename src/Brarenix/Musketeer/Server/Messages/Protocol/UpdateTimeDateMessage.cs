/*
 * Builds a set-time command whose payload is computed on first read rather than at construction,
 * from the local clock plus an optional offset. Automatic is carried for callers to read.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateTimeDateMessage : BaseAcProtocolMessage, IUpdateTimeDateMessage
    {
        readonly TimeSpan tsDiff;
        readonly bool bAutomatic;

        public override byte[] Data
        {
            get
            {
                // The time is captured when Data is first read and kept afterwards, so later reads
                // return that same moment.
                if (base.Data == null)
                {
                    DateTime dt = DateTime.Now + tsDiff;

                    // The year is sent as an offset from 2000, and the day of week as the .NET
                    // DayOfWeek value, with Sunday as 0.
                    Data = new[]
                    {
                        (byte) (dt.Year - 2000),
                        (byte) dt.Month,
                        (byte) dt.DayOfWeek,
                        (byte) dt.Day,
                        (byte) dt.Hour,
                        (byte) dt.Minute,
                        (byte) dt.Second
                    };
                }

                return base.Data;
            }
        }

        public bool Automatic { get { return bAutomatic; } }

        public UpdateTimeDateMessage(int id, int netid, int pnlid, TimeSpan ts = new TimeSpan(), bool automatic = true)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_time_date;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            tsDiff = ts;
            bAutomatic = automatic;
        }
    }
}
