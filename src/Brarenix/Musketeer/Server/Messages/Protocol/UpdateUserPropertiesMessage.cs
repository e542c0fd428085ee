/*
 * Packs up to four user card records of 36 bytes each into one access-card update. Each record
 * starts with the user number, high byte first. An erased user gets 0xFF in every other byte.
 * Other users get BCD PIN codes, packed start and expiry dates, output group, flags, timezones, a
 * counter, parking and group values, antipassback immunity and dual-authentication timezones.
 * Infos collects the users' non-null Info objects. A second constructor wraps a single user.
 */
namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Shared.ACEntities;

	/// <summary>
	/// Single card update property message.
	/// </summary>
	sealed class UpdateUserPropertiesMessage : BaseAcProtocolMessage
	{
		public UpdateUserPropertiesMessage(int id, int netid, int pnlid, List<UserInfo> usrs) : base(id, netid, pnlid)
		{
			Command = AC215Commands.ACCESSCARDUPDATE;
			ExpectedResponse = AC215Commands.ASTERIX_DATA_OK;
			if (usrs.Count > 4)
			{
				// Users past the fourth are dropped, so Data is at most 144 bytes.
				usrs = new List<UserInfo>(usrs.Take(4));
			}
			Data = new byte[usrs.Count * 36]; //each card takes 36 bytes.
			this.Infos = usrs.Where(u => u.Info != null).Select(u => u.Info).Cast<BaseEntityInfo>().ToArray();
			// jj runs to 4, but only indices below usrs.Count are written, so the fifth pass does
			// nothing.
			for (int jj = 0; jj < 5; jj++)
			{
				int page = jj * 36;
				if (jj < usrs.Count) //we have an actual card here.
				{
					// The user number is cut to 16 bits and reversed to high byte first on
					// little-endian machines. For example, 258 becomes 0x01, 0x02.
					byte[] u = BitConverter.GetBytes((ushort)usrs[jj].UserNum);
					if (BitConverter.IsLittleEndian)
					{
						Array.Reverse(u);
					}
					Array.ConstrainedCopy(u, 0, Data, page, 2);
					if (!usrs[jj].Erase ) //non erases.
					{
						if (!string.IsNullOrWhiteSpace(usrs[jj].Pin))
						{
							// Real zero digits become 'A' and padding uses '0', so padding stays
							// apart from zeros. For example, "1205" becomes "12A50000" and fills
							// four bytes in pairs. Digits past the eighth are ignored, and a pair
							// that throws in conversion is written as 0.
							var digits = usrs[jj].Pin.Replace("0", "A");
							digits = digits.PadRight(8, '0');
							for (var i = 0; i < 4; i++)
							{
								try
								{
									Data[2 + i + page] = ConvertToBCD(digits[i << 1], digits[(i << 1) + 1]);
								}
								catch
								{
									Data[2 + i + page] = 0;
								}
							}
						}
						else
						{
							Array.ConstrainedCopy(FF, 0, Data, 2 + page, 4);
						}
						// The two-digit year is split. Its bits 4 to 6 go to the top three bits of
						// the day byte, and its low four bits go under the month. For example, 17
						// May 2023 (year 23, 0x17) gives 0x31 and 0x57.
						byte splityear = (byte)(usrs[jj].StartDate.Year % 100); //YYMMDD
						Data[6 + page] = (byte)(((splityear & 0x70) << 1) | (byte)usrs[jj].StartDate.Day);
						Data[7 + page] = (byte)((usrs[jj].StartDate.Month << 4) | (splityear & 0x0F));
						Data[22 + page] = (byte)usrs[jj].StartDate.Hour;
						Data[23 + page] = (byte)usrs[jj].StartDate.Minute;
						// Without a valid expiry, bytes 24 and 25 stay 0, and bytes 20 and 21
						// filled here are overwritten by the counter below.
						if (usrs[jj].ValidDate)
						{
							splityear = (byte)(usrs[jj].ExpirationDate.Year % 100);
							Data[8 + page] = (byte)(((splityear & 0x70) << 1) | (byte)usrs[jj].ExpirationDate.Day);
							Data[9 + page] = (byte)((usrs[jj].ExpirationDate.Month << 4) | (splityear & 0x0F));
							Data[24 + page] = (byte)usrs[jj].ExpirationDate.Hour;
							Data[25 + page] = (byte)usrs[jj].ExpirationDate.Minute;
						}
						else
						{
							Array.ConstrainedCopy(FF, 0, Data, 8 + page, 2);
							Array.ConstrainedCopy(FF, 0, Data, 20 + page, 2);
						}
						Data[10 + page] = (byte)usrs[jj].OutGroup;
						Data[11 + page] = usrs[jj].Flags;
						// At most eight timezone bytes are copied, and missing ones stay 0.
						for (int j = 0; (j < 8) && (j < usrs[jj].Timezones.Length); j++)
						{
							Data[12 + j + page] = usrs[jj].Timezones[j];
						}
						u = BitConverter.GetBytes(usrs[jj].Counter);
						if (BitConverter.IsLittleEndian)
						{
							Array.Reverse(u);
						}
						// After reversal, the top bit of the first counter byte carries the
						// NewCounter flag.
						if (usrs[jj].NewCounter)
						{
							u[0] |= 0x80;
						}
						else
						{
							u[0] &= 0x7F;
						}
						// The pair 0x00, 0x01 is sent as 0x80, 0x00 instead.
						if ((u[0]==0)&&(u[1]==1)) //avoid zero values.
						{
							u[0]=0x80;
							u[1]=0;
						}
						Array.ConstrainedCopy(u, 0, Data, 20 + page, 2);
						// Parking sub-groups above 127 are written as 0.
						Data[26 + page] = usrs[jj].ParkingSubGroup <= 127 ? usrs[jj].ParkingSubGroup : (byte)0;
						Data[27 + page] = usrs[jj].GroupCardAndCard;
						if (!string.IsNullOrWhiteSpace(usrs[jj].DuressPinCode))
						{
							var digits = usrs[jj].DuressPinCode.Replace("0", "A");
							digits = digits.PadRight(8, '0');
							for (var i = 0; i < 4; i++)
							{
								try
								{
									Data[28 + i + page] = ConvertToBCD(digits[i << 1], digits[(i << 1) + 1]);
								}
								catch
								{
									Data[28 + i + page] = 0;
								}
							}
						}
						else
						{
							Array.ConstrainedCopy(FF, 0, Data, 28 + page, 4);
						}
						Data[32 + page] = usrs[jj].AntipImmunity;
						// The timezone numbers are stored minus one. When dual authentication is
						// off, bytes 33 and 34 stay 0, and byte 35 is never written.
						if (usrs[jj].DualAuthenticationTimezoneIsEnabled)
						{
							Data[33 + page] = (byte)(usrs[jj].DualAuthenticationForceTimezone - 1);
							Data[34 + page] = (byte)(usrs[jj].DualAuthenticationImmunityTimezone - 1);
						}
					}
					else //erases
					{
						// An erase keeps only the user number and fills bytes 2 to 35 with 0xFF.
						for (int j = 2; j < 36; j++)
						{
							Data[(jj*36)+j] = 0xFF;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends one user as a one-record message.
		/// </summary>
		public UpdateUserPropertiesMessage(int id, int netid, int pnlid, UserInfo usr) :
			this(id, netid, pnlid, new List<UserInfo> { usr })
		{
		}

	}
}
