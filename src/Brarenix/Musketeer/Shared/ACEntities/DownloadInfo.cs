using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One job still to be sent to a panel: the command of the message the panel's network builds
	/// for it, and the record it concerns. Its ID is the id of that message, so the network deletes
	/// the row when the panel acknowledges it.
	/// </summary>
	[Serializable]
	public class DownloadInfo : BaseEntityInfo
	{
		public int IdNetwork;

		public int IdPanel;

		/// <summary>
		/// The command of the message to build.
		/// </summary>
		public AC215Commands eCommand;

		/// <summary>
		/// The record the command sends: a door, reader, card or link id, or the panel's own.
		/// </summary>
		public int IdRecord;

		/// <summary>
		/// A value of the command: a slot, a group number or a timeout.
		/// </summary>
		public int iTemp1;

		/// <summary>
		/// A second value of the command.
		/// </summary>
		public int iTemp2;

		/// <summary>
		/// The slots or codes of a command sent for many at once.
		/// </summary>
		public int[] MassIds = new int[0];

		/// <summary>
		/// When the row was written.
		/// </summary>
		public DateTime dtCreated = DateTime.Now;

		public DownloadInfo()
		{
		}

		public DownloadInfo(int IdNetwork, int IdPanel, AC215Commands eCommand, int IdRecord)
			: this(IdNetwork, IdPanel, eCommand, IdRecord, 0, 0)
		{
		}

		public DownloadInfo(int IdNetwork, int IdPanel, AC215Commands eCommand, int IdRecord, int iTemp1, int iTemp2)
		{
			this.IdNetwork = IdNetwork;
			this.IdPanel = IdPanel;
			this.eCommand = eCommand;
			this.IdRecord = IdRecord;
			this.iTemp1 = iTemp1;
			this.iTemp2 = iTemp2;
		}
	}
}
