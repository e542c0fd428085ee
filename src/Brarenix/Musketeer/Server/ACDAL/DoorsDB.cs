using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The doors of the panels. A door is opened by its output (DoorInfo.IdOutput) and watched by
	/// the input of its number on its panel.
	/// </summary>
	public class DoorsDB : BaseDB<DoorsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Doors", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Doors");
		}

		public DoorInfo[] GetDoors()
		{
			return Select<DoorInfo>("Doors");
		}

		public DoorInfo GetDoorById(int id)
		{
			return SelectById<DoorInfo>("Doors", id);
		}

		/// <summary>
		/// The door of this id. A door holds no list of its readers (see ReaderDB.GetReadersByDoor),
		/// so ReturnReaders changes nothing.
		/// </summary>
		public DoorInfo GetDoorById(int id, bool ReturnReaders)
		{
			return GetDoorById(id);
		}

		/// <summary>
		/// The door of a number on a panel, or null.
		/// </summary>
		public DoorInfo GetDoorBySlot(byte doornum, int pnlid)
		{
			return GetDoorsByPanel(pnlid).FirstOrDefault(d => d.wDoorNumber == doornum);
		}

		/// <summary>
		/// The door a panel's output opens, or null. Doors name their output by its number on the
		/// panel (DoorInfo.IdOutput), so idout is that number whatever byNumber says.
		/// </summary>
		public DoorInfo GetDoorByOutputId(byte idout, int pnlid, bool byNumber)
		{
			return GetDoorsByPanel(pnlid).FirstOrDefault(d => d.IdOutput == idout);
		}

		/// <summary>
		/// The output that opens the door of a reader, or 0.
		/// </summary>
		public int GetDoorOutputByReader(int reader)
		{
			ReaderInfo info = ReaderDB.Instance.GetReaderById(reader);
			DoorInfo door = info == null ? null : GetDoorById(info.IdDoor);
			return door == null ? 0 : door.IdOutput;
		}

		public DoorInfo[] GetDoorsByPanel(int pnlid)
		{
			return Select<DoorInfo>("Doors", "IdPanel = @p0", pnlid);
		}

		public DoorInfo[] GetDoorsByNetwork(int idnet)
		{
			var panels = new HashSet<int>(PanelsDB.Instance.GetFullPanelsByNet(idnet).Select(p => p.ID));
			return GetDoors().Where(d => panels.Contains(d.IdPanel)).ToArray();
		}

		/// <summary>
		/// The doors of a panel that wait for a first person (DoorInfo.bFirstDelay).
		/// </summary>
		public DoorInfo[] GetDoorsFirstPersonByPanel(int pnlid)
		{
			return GetDoorsByPanel(pnlid).Where(d => d.bFirstDelay).ToArray();
		}

		/// <summary>
		/// The doors of the enabled panels.
		/// </summary>
		public DoorInfo[] GetDoorAvailable()
		{
			var panels = new HashSet<int>(PanelsDB.Instance.GetPanels().Where(p => p.bEnabled).Select(p => p.ID));
			return GetDoors().Where(d => panels.Contains(d.IdPanel)).ToArray();
		}

		/// <summary>
		/// The doors an operator can use. Operators are not limited to some panels by this layer,
		/// so these are the doors of the enabled panels.
		/// </summary>
		public DoorInfo[] GetDoorAvailableByOperator(int operID)
		{
			return GetDoorAvailable();
		}

		/// <summary>
		/// The doors an operator can use, read again from the database.
		/// </summary>
		public DoorInfo[] GetDoorAvailableByOperatorRenewed(int operID)
		{
			return GetDoorAvailableByOperator(operID);
		}

		private void Store(DoorInfo info)
		{
			Save("Doors", info, "IdPanel", info.IdPanel);
		}

		private void Changed(DoorInfo info, EntityAction action)
		{
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Door, action));
		}

		/// <summary>
		/// Stores a new door, queues its configuration for its panel and returns its id.
		/// </summary>
		public int InsertDoor(DoorInfo info)
		{
			if (GetDoorBySlot((byte)info.wDoorNumber, info.IdPanel) != null)
				throw new ArgumentException("Panel " + info.IdPanel + " has a door " + info.wDoorNumber + " already");
			info.ID = 0;
			Store(info);
			DownloadDB.Instance.InsertPanelDownloads(info.IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdateDoorConfigurations, info.ID));
			Changed(info, EntityAction.Insert);
			return info.ID;
		}

		/// <summary>
		/// Stores a door's settings and queues its configuration for its panel.
		/// </summary>
		public void UpdateDoor(DoorInfo info)
		{
			if (GetDoorById(info.ID) == null)
				throw new ArgumentException("No door " + info.ID);
			Store(info);
			DownloadDB.Instance.InsertPanelDownloads(info.IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdateDoorConfigurations, info.ID));
			Changed(info, EntityAction.Update);
		}

		/// <summary>
		/// Stores the state the panel reported for a door (wStatus, wStatusManual).
		/// </summary>
		public void UpdateDoorStatus(DoorInfo info)
		{
			DoorInfo door = GetDoorById(info.ID);
			if (door == null)
				return;
			door.wStatus = info.wStatus;
			door.wStatusManual = info.wStatusManual;
			Store(door);
		}

		/// <summary>
		/// Sets whether a door of a panel is interlocked, and queues the panel's configuration,
		/// which carries the interlock of its doors.
		/// </summary>
		public void UpdateDoorInterlock(int wDoorNumber, int IdPanel, bool bInterlock)
		{
			DoorInfo door = GetDoorBySlot((byte)wDoorNumber, IdPanel);
			if (door == null)
				return;
			SetInterlock(door, bInterlock);
			DownloadDB.Instance.InsertPanelDownloads(IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdatePanelConfiguration, IdPanel));
		}

		internal void SetInterlock(DoorInfo door, bool bInterlock)
		{
			door.bInterlock = bInterlock;
			Store(door);
		}

		/// <summary>
		/// Deletes a door and queues its panel's configuration.
		/// </summary>
		public void DeleteDoor(int door)
		{
			DoorInfo info = GetDoorById(door);
			Delete("Doors", "ID = @p0", door);
			if (info == null)
				return;
			DownloadDB.Instance.InsertPanelDownloads(info.IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdatePanelConfiguration, info.IdPanel));
			Changed(info, EntityAction.Delete);
		}

		public void DeleteDoorByPanel(int pnl)
		{
			foreach (DoorInfo door in GetDoorsByPanel(pnl))
			{
				Delete("Doors", "ID = @p0", door.ID);
				Changed(door, EntityAction.Delete);
			}
		}
	}
}
