/*
 * Builds a FORGIVE command for a user selection at a reader. It expects ACK and is marked as
 * expiring after 15 seconds.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	/// <summary>
        /// Forgive AxV5 Antipassback to user message.
	/// </summary>
	internal sealed class Forgive825AntipassbackMessage : BaseAc825ProtocolMessage, IForgiveAntipassbackMessage
	{
		/// <summary>
		/// Reader and user selection are kept, truncated to byte and ushort, so handlers can read
		/// them back.
		/// </summary>
		private readonly byte bytReader;
		private readonly ushort shtUserSelection;

		public byte Reader { get { return bytReader; } }
		public ushort UserSelection { get { return shtUserSelection; } }

        public Forgive825AntipassbackMessage(int id, int netid, int pnlid, int fat, int rdr, int sel) : base(id, netid, pnlid)
		{
			Command = AC215Commands.FORGIVE;
			ExpectedResponse = AC215Commands.ACK;
			CanBeExpirated = true;
			ExpirationTime = new TimeSpan(0, 0, 15);
			
			bytReader = (byte)rdr;
			shtUserSelection = (ushort)sel;
			
			// Payload: Data[0] is fat, Data[1] the reader, Data[2] zero, and Data[3..5] the first
			// three bytes of SlotToArray(sel). ConstrainedCopy throws if that array is shorter
			// than three bytes.
			Data = new byte[6];
			Data[0] = (byte)fat;
			Data[1] = (byte)rdr;
			var slot = SlotToArray(sel);
			Array.ConstrainedCopy(slot, 0, Data, 3, 3);
		}
	}
}
