using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The readers of the panels.
	/// </summary>
	public class ReaderDB : BaseDB<ReaderDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Readers", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Readers");
		}

		public ReaderInfo[] GetReaders()
		{
			return Select<ReaderInfo>("Readers");
		}

		public ReaderInfo GetReaderById(int id)
		{
			return SelectById<ReaderInfo>("Readers", id);
		}

		public int GetReadersNum()
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Readers"));
		}

		public ReaderInfo[] GetReadersByDoor(int door)
		{
			return GetReaders().Where(r => r.IdDoor == door).ToArray();
		}

		public ReaderInfo[] GetReadersByPanel(int pnlid)
		{
			return Select<ReaderInfo>("Readers", "IdPanel = @p0", pnlid);
		}

		/// <summary>
		/// The reader of a number on a panel, or null.
		/// </summary>
		public ReaderInfo GetReaderBySlot(byte rdr, int pnlid)
		{
			return GetReadersByPanel(pnlid).FirstOrDefault(r => r.wReader == rdr);
		}

		/// <summary>
		/// The readers that read a reader format.
		/// </summary>
		public ReaderInfo[] GetReadersByReaderFormat(int id)
		{
			return GetReaders().Where(r => r.ReaderFormats != null && r.ReaderFormats.Any(f => f != null && f.ID == id)).ToArray();
		}

		/// <summary>
		/// The readers an access group can still be given. Access groups are not stored by this
		/// layer yet, so these are the readers of the enabled panels.
		/// </summary>
		public ReaderInfo[] GetReadersFreeByAcc(int acc)
		{
			var panels = new HashSet<int>(PanelsDB.Instance.GetPanels().Where(p => p.bEnabled).Select(p => p.ID));
			return GetReaders().Where(r => panels.Contains(r.IdPanel)).ToArray();
		}

		/// <summary>
		/// The readers a client chooses from for an access group: every reader.
		/// </summary>
		public AccessGroupReadersInfo GetAllReadersAndAccessGroups(int IdAccGrp)
		{
			return new AccessGroupReadersInfo { ID = IdAccGrp, Readers = GetReaders() };
		}

		/// <summary>
		/// Whether the reader keeps antipassback (ReaderInfo.bAntipassEnabled).
		/// </summary>
		public bool HasAntipass(long ID)
		{
			ReaderInfo reader = GetReaderById((int)ID);
			return reader != null && reader.bAntipassEnabled;
		}

		/// <summary>
		/// 1 when the reader keeps antipassback, 0 otherwise.
		/// </summary>
		public byte HasAlarmsOrAntipass(long ID)
		{
			return (byte)(HasAntipass(ID) ? 1 : 0);
		}

		private void Store(ReaderInfo info)
		{
			Save("Readers", info, "IdPanel", info.IdPanel);
		}

		/// <summary>
		/// Stores a new reader and returns its id.
		/// </summary>
		internal int InsertReader(ReaderInfo info)
		{
			info.ID = 0;
			Store(info);
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Reader, EntityAction.Insert));
			return info.ID;
		}

		/// <summary>
		/// Stores a reader's settings and queues them for its panel.
		/// </summary>
		public void UpdateReader(ReaderInfo info)
		{
			if (GetReaderById(info.ID) == null)
				throw new ArgumentException("No reader " + info.ID);
			Store(info);
			DownloadDB.Instance.InsertPanelDownloads(info.IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdateReader, info.ID));
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Reader, EntityAction.Update));
		}

		/// <summary>
		/// Stores the state the panel reported for a reader (wStatus, wStatusManual).
		/// </summary>
		public void UpdateReaderStatus(ReaderInfo rdr)
		{
			ReaderInfo reader = GetReaderById(rdr.ID);
			if (reader == null)
				return;
			reader.wStatus = rdr.wStatus;
			reader.wStatusManual = rdr.wStatusManual;
			Store(reader);
		}

		/// <summary>
		/// Queues the settings of every reader that reads a reader format, after the format
		/// changed.
		/// </summary>
		public void UpdateReadersByReaderFormat(int id)
		{
			foreach (IGrouping<int, ReaderInfo> panel in GetReadersByReaderFormat(id).GroupBy(r => r.IdPanel))
				DownloadDB.Instance.InsertPanelDownloads(panel.Key, panel.Select(r => new DownloadInfo(0, 0, AC215Commands.UpdateReader, r.ID)).ToArray());
		}

		/// <summary>
		/// Sets whether a reader of a panel keeps antipassback, and queues the panel's
		/// configuration, which carries the antipassback of its readers.
		/// </summary>
		public void UpdateDoorAntipassEnabled(int wReader, int IdPanel, bool bAntipassEnabled)
		{
			ReaderInfo reader = GetReaderBySlot((byte)wReader, IdPanel);
			if (reader == null)
				return;
			reader.bAntipassEnabled = bAntipassEnabled;
			Store(reader);
			DownloadDB.Instance.InsertPanelDownloads(IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdatePanelConfiguration, IdPanel));
		}

		/// <summary>
		/// Sets the antipassback of the readers of a panel, one flag each in number order, and
		/// queues the panel's configuration.
		/// </summary>
		public void UpdateDoorsAntipassEnabled(int IdPanel, bool[] bAntipassEnabled)
		{
			SetAntipass(IdPanel, bAntipassEnabled);
			DownloadDB.Instance.InsertPanelDownloads(IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdatePanelConfiguration, IdPanel));
		}

		internal void SetAntipass(int IdPanel, bool[] bAntipassEnabled)
		{
			ReaderInfo[] readers = GetReadersByPanel(IdPanel).OrderBy(r => r.wReader).ToArray();
			for (int i = 0; i < readers.Length && i < bAntipassEnabled.Length; i++)
			{
				readers[i].bAntipassEnabled = bAntipassEnabled[i];
				Store(readers[i]);
			}
		}

		internal void DeleteReadersByPanel(int pnl)
		{
			Delete("Readers", "IdPanel = @p0", pnl);
		}
	}
}
