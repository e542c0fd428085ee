/*
 * Encodes one two-day frame of a timezone into a 130-byte message. Byte 0 is the frame, byte 1 is
 * the zero-based timezone ID, and each day has 64 bytes holding up to 16 four-byte intervals.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	using Shared.ACEntities;

	/// <summary>
	/// Insert update TZ command.
	/// </summary>
	sealed class UpdateTimezonesMessage : BaseAcProtocolMessage
	{
		public UpdateTimezonesMessage(int id, int netid, int pnlid, TimezoneInfo tz,int frame, bool bAC215) : base(id, netid, pnlid)
		{
			Command = AC215Commands.UPDATETIMEZONE;
			ExpectedResponse = AC215Commands.ASTERIX_DATA_OK;
			this.Infos = new BaseEntityInfo[] { tz };
			Data = new byte[130];
			Data[0] = (byte)frame;
			Data[1] = (byte)(tz.ID - 1);
			// Frame 1 covers days 0 and 1, and frame 2 covers days 2 and 3.
			int row = (frame - 1) << 1;
			for (int i = 2; i < Data.Length; i++)
			{
				// Interval slots that are not filled stay 0xFF.
				Data[i] = 0xFF;
			}
			for (int i = 0, j=0; i < tz.arrDays.Count; i++, j++)
			{
				int part = tz.arrDays[i].eDay - row;
				if (part >= 0 && part < 2)
				{
					// j restarts at 0 whenever an in-frame entry's day differs from the previous
					// entry's day. A day's entries must therefore be adjacent, or later ones
					// overwrite earlier slots.
					if (i > 0 && (tz.arrDays[i - 1].eDay - row) != part)
					{
						j = 0;
					}
					// Intervals beyond the sixteenth of a day are dropped.
					if (j > 15)
					{
						continue;
					}
					// For example, the second day (part 1) with interval j 2 starts at 64 + 8 + 2
					// = 74.
					int offset = (part << 6) + (j << 2) + 2;
					Data[offset] = (byte) (tz.arrDays[i].tStart.Hour);
					Data[offset + 1] = (byte) (tz.arrDays[i].tStart.Minute);
					Data[offset + 2] = (byte) (tz.arrDays[i].tEnd.Hour);
					Data[offset + 3] = (byte) (tz.arrDays[i].tEnd.Minute);
				}
			}
		}
	}
}
