/*
 * Builds a set-time-date command that expects an Ack. Its payload holds the local clock plus a
 * fixed offset. The Data getter fills the payload on first read, and again on every read while a
 * runtime switch is on. Automatic reports the flag passed to the constructor, which is true by
 * default.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.TimeSync
{
    internal sealed class UpdateTimeDateMessage : BaseAc825ProtocolMessage, IUpdateTimeDateMessage, IMessage
    {
        private readonly TimeSpan timeOffset;

        private readonly bool automatic;

        public override byte[] Data
        {
            get
            {
                DateTime time = DateTime.Now + timeOffset;
                bool rebuild = Resources.CryptoHelper.IsEnabled(1448);
                // When the switch is off, a payload that has already been built is reused, so
                // later reads send the same stamp.
                if (!rebuild && base.Data == null)
                {
                    time = DateTime.Now + timeOffset;
                    rebuild = true;
                }
                if (rebuild)
                {
                    // Seven bytes in this order: year minus 2000, month, day of week (Sunday is
                    // 0), day, hour, minute, second. Year offsets above 255 wrap in the byte cast.
                    Data = new byte[] { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.DayOfWeek, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second };
                }
                return base.Data;
            }
        }

        public bool Automatic
        {
            get
            {
                return automatic;
            }
        }

        public UpdateTimeDateMessage(int networkId, int panelId, int nodeId, TimeSpan offset = default(TimeSpan), bool isAutomatic = true) : base(networkId, panelId, nodeId)
        {
            Command = AC215Commands.SetTimeDate;
            ExpectedResponse = AC215Commands.Ack;
            timeOffset = offset;
            automatic = isAutomatic;
        }
    }
}
