using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The panels of the networks.
	/// </summary>
	public class PanelsDB : BaseDB<PanelsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Panels", "IdNetwork INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The panel of this id, or null.
		/// </summary>
		public BasePanelInfo GetPanelsById(int id)
		{
			return SelectById<BasePanelInfo>("Panels", id);
		}

		public BasePanelInfo[] GetPanels()
		{
			return Select<BasePanelInfo>("Panels");
		}

		public BasePanelInfo[] GetPanelsByIds(IEnumerable<int> idPanel)
		{
			var ids = new HashSet<int>(idPanel);
			return GetPanels().Where(p => ids.Contains(p.ID)).ToArray();
		}

		/// <summary>
		/// The panels of a network, without the extension boards of its AC-825 panels.
		/// </summary>
		public BasePanelInfo[] GetPanelsByNet(int net)
		{
			return GetFullPanelsByNet(net).Where(p => !(p is PanelExt825Info)).ToArray();
		}

		/// <summary>
		/// The panels of a network with the extension boards of its AC-825 panels.
		/// </summary>
		public BasePanelInfo[] GetFullPanelsByNet(int net)
		{
			return Select<BasePanelInfo>("Panels", "IdNetwork = @p0", net);
		}

		/// <summary>
		/// The panel of this id with all it stores, or null.
		/// </summary>
		public BasePanelInfo GetFullPanel(int id)
		{
			return GetPanelsById(id);
		}

		/// <summary>
		/// The panel at an address of a network, or null.
		/// </summary>
		public BasePanelInfo GetPanelByHardware(int net, int grp)
		{
			return GetFullPanelsByNet(net).FirstOrDefault(p => p.IdHardware == grp);
		}

		/// <summary>
		/// The enabled (enbl) or the disabled panels of a network.
		/// </summary>
		public BasePanelInfo[] GetPanelsEnabledByNet(int idnet, bool enbl)
		{
			return GetFullPanelsByNet(idnet).Where(p => p.bEnabled == enbl).ToArray();
		}

		public int GetPanelsNumByNet(int net)
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Panels WHERE IdNetwork = @p0", net));
		}

		public int GetEnabledPanelCountByNet(int idnet)
		{
			return GetPanelsEnabledByNet(idnet, true).Length;
		}

		/// <summary>
		/// Whether any panel is stored.
		/// </summary>
		public bool HasPanels()
		{
			return Scalar("SELECT 1 FROM Panels LIMIT 1") != null;
		}

		/// <summary>
		/// Whether any panel is stored.
		/// </summary>
		public bool IfPanelsExist()
		{
			return HasPanels();
		}

		public override int GetFreeID()
		{
			return FreeId("Panels");
		}

		/// <summary>
		/// Whether a link of the panel raises an alarm.
		/// </summary>
		public override bool HasAlarms(long id)
		{
			return LinksPanelDB.Instance.GetLinksPanel().Any(l => l.IdPanel == id && l.bAlarm);
		}

		/// <summary>
		/// The smallest address from 1 that no panel of the network has.
		/// </summary>
		public int GetFreeHardware(int net)
		{
			return FreeAddresses(net).First();
		}

		/// <summary>
		/// The next free address after the one GetFreeHardware gives, for a second panel added
		/// with the first.
		/// </summary>
		public int GetFreeHardwareSecond(int net)
		{
			return FreeAddresses(net).Skip(1).First();
		}

		private IEnumerable<int> FreeAddresses(int net)
		{
			var used = new HashSet<int>(GetFullPanelsByNet(net).Select(p => p.IdHardware));
			for (int address = 1; ; address++)
				if (!used.Contains(address))
					yield return address;
		}

		/// <summary>
		/// The enabled panels of a network that an access group can still be given. Access groups
		/// are not stored by this layer yet, so these are all the enabled panels of the network.
		/// </summary>
		public BasePanelInfo[] GetFreeAccGrpPanels(int net, int grp)
		{
			return GetPanelsEnabledByNet(net, true);
		}

		/// <summary>
		/// The panels with a reader that counts users (ReaderInfo.bCounter).
		/// </summary>
		public BasePanelInfo[] GetPanelsWithUserCounter()
		{
			var ids = new HashSet<int>(ReaderDB.Instance.GetReaders().Where(r => r.bCounter).Select(r => r.IdPanel));
			return GetPanels().Where(p => ids.Contains(p.ID)).ToArray();
		}

		/// <summary>
		/// The panels with a reader that counts users, for an access group. Access groups are not
		/// stored by this layer yet, so these are all such panels.
		/// </summary>
		public BasePanelInfo[] GetPanelsWithUserCounterByAccessID(int id)
		{
			return GetPanelsWithUserCounter();
		}

		/// <summary>
		/// Whether the panel has a reader that counts users.
		/// </summary>
		public bool GetIfPanelsWithUserCounter(int id)
		{
			return ReaderDB.Instance.GetReadersByPanel(id).Any(r => r.bCounter);
		}

		private void Store(BasePanelInfo info)
		{
			Save("Panels", info, "IdNetwork", info.IdNetwork);
		}

		private void Changed(EntityAction action, params BasePanelInfo[] panels)
		{
			if (panels.Length > 0)
				OnEntityChanged(new EntitiesChangedEventArgs(panels, EntityType.Panel, action));
		}

		private BasePanelInfo Stored(int id)
		{
			BasePanelInfo panel = GetPanelsById(id);
			if (panel == null)
				throw new ArgumentException("No panel " + id);
			return panel;
		}

		/// <summary>
		/// Changes a stored panel in one transaction (BaseDB.Change).
		/// </summary>
		private BasePanelInfo ChangeStored(int id, Action<BasePanelInfo> change)
		{
			BasePanelInfo panel = Change("Panels", id, change);
			if (panel == null)
				throw new ArgumentException("No panel " + id);
			return panel;
		}

		/// <summary>
		/// Stores a new panel with the readers of its model and its event filter, sets the
		/// antipassback of its readers and the interlock of its doors (one flag each, in number
		/// order), queues its configuration for its network and returns it with its id. A second
		/// panel at the same address of a network is refused.
		/// </summary>
		public BasePanelInfo InsertPanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
		{
			if (info.IdNetwork != 0 && GetPanelByHardware(info.IdNetwork, info.IdHardware) != null)
				throw new ArgumentException("Network " + info.IdNetwork + " has a panel at address " + info.IdHardware + " already");
			info.ID = 0;
			Store(info);
			for (int i = 1; i <= ReaderCount(info.wACType); i++)
				ReaderDB.Instance.InsertReader(new ReaderInfo { IdPanel = info.ID, wReader = i, tDesc = info.tDesc + " - " + i });
			ApplySettings(info, interlock, antip, filters);
			DownloadDB.Instance.InsertPanelDownloads(info.ID, ConfigurationJobs(info, filters != null));
			Changed(EntityAction.Insert, info);
			return info;
		}

		/// <summary>
		/// The number of readers of a controller model, as its name gives it (2, 4 or 8 readers);
		/// 0 for the other models, whose readers are on their extension boards.
		/// </summary>
		private static int ReaderCount(eACType model)
		{
			string name = model.ToString();
			if (name.Contains("8R"))
				return 8;
			if (name.Contains("4Readers"))
				return 4;
			if (name.Contains("2Readers") || name.Contains("2MR"))
				return 2;
			return 0;
		}

		/// <summary>
		/// Stores an extension board of an AC-825 panel as a panel of its network and queues its
		/// configuration.
		/// </summary>
		public BasePanelInfo InsertBoardToPanel(BasePanelInfo panel)
		{
			return InsertPanel(panel, null, null, null);
		}

		/// <summary>
		/// Stores a panel's settings, with the interlock of its doors, the antipassback of its
		/// readers and its event filter where given (null: unchanged). Unless the settings come
		/// from the panel itself (critical), its configuration is queued for its network; noevent
		/// keeps clients from being told.
		/// </summary>
		public void UpdatePanel(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters, bool noevent, bool critical)
		{
			Stored(info.ID);
			Store(info);
			ApplySettings(info, interlock, antip, filters);
			if (!critical)
				DownloadDB.Instance.InsertPanelDownloads(info.ID, ConfigurationJobs(info, filters != null));
			if (!noevent)
				Changed(EntityAction.Update, info);
		}

		/// <summary>
		/// Stores the panel's own row only: nothing is queued for the panel.
		/// </summary>
		public void UpdatePanelOnly(BasePanelInfo info, bool noevent)
		{
			Stored(info.ID);
			Store(info);
			if (!noevent)
				Changed(EntityAction.Update, info);
		}

		private void ApplySettings(BasePanelInfo info, bool[] interlock, bool[] antip, PanelFilterInfo[] filters)
		{
			if (interlock != null)
			{
				DoorInfo[] doors = DoorsDB.Instance.GetDoorsByPanel(info.ID).OrderBy(d => d.wDoorNumber).ToArray();
				for (int i = 0; i < doors.Length && i < interlock.Length; i++)
					DoorsDB.Instance.SetInterlock(doors[i], interlock[i]);
			}
			if (antip != null)
				ReaderDB.Instance.SetAntipass(info.ID, antip);
			if (filters != null)
				PanelFilterDB.Instance.ReplaceFilters(filters, info.ID);
		}

		/// <summary>
		/// The jobs that send a panel's own configuration, and its event filter when it changed.
		/// </summary>
		private static DownloadInfo[] ConfigurationJobs(BasePanelInfo info, bool filter)
		{
			var jobs = new List<DownloadInfo> { new DownloadInfo(0, info.ID, AC215Commands.UpdatePanelConfiguration, info.ID) };
			if (filter)
				jobs.Add(new DownloadInfo(0, info.ID, AC215Commands.UpdateEventFilter, 0));
			return jobs.ToArray();
		}

		/// <summary>
		/// Queues the whole configuration of a panel for its network: its own settings, event
		/// filter, doors, readers, inputs, input and output groups, and for AC-825 panels its
		/// outputs.
		/// </summary>
		public void DownloadPanel(BasePanelInfo info)
		{
			BasePanelInfo panel = Stored(info.ID);
			var jobs = new List<DownloadInfo>(ConfigurationJobs(panel, true));
			jobs.AddRange(DoorsDB.Instance.GetDoorsByPanel(panel.ID).Select(d => new DownloadInfo(0, panel.ID, AC215Commands.UpdateDoorConfigurations, d.ID)));
			jobs.AddRange(ReaderDB.Instance.GetReadersByPanel(panel.ID).Select(r => new DownloadInfo(0, panel.ID, AC215Commands.UpdateReader, r.ID)));
			jobs.Add(new DownloadInfo(0, panel.ID, AC215Commands.UpdateInputsConfigurations, 0));
			if (panel is Ac825PanelInfo || panel is PanelExt825Info)
				jobs.Add(new DownloadInfo(0, panel.ID, AC215Commands.CMD_UPDATE_OUTPUTS_DEFINITIONS, 0));
			foreach (int range in new[] { 0, 64 })
			{
				jobs.Add(new DownloadInfo(0, panel.ID, AC215Commands.UpdateInputGroups, 0, range, 0));
				jobs.Add(new DownloadInfo(0, panel.ID, AC215Commands.UpdateLinkGroups, 0, range, 0));
			}
			DownloadDB.Instance.InsertPanelDownloads(panel.ID, jobs.ToArray());
		}

		/// <summary>
		/// Deletes a panel with its doors, readers, inputs, outputs, their group rows, its event
		/// filter, its pending jobs and its slots.
		/// </summary>
		public void DeletePanel(BasePanelInfo info)
		{
			DoorsDB.Instance.DeleteDoorByPanel(info.ID);
			ReaderDB.Instance.DeleteReadersByPanel(info.ID);
			InputDB.Instance.DeleteInputByPanel(info.ID);
			OutputDB.Instance.DeleteOutputByPanel(info.ID);
			InputPanelDB.Instance.DeleteInputPanelByPanel(info.ID);
			OutputPanelDB.Instance.DeleteOutputPanelByPanel(info.ID);
			LinksPanelDB.Instance.DeleteLinksPanelByPanel(info.ID);
			PanelFilterDB.Instance.DeleteFilterByPanel(info.ID);
			DownloadDB.Instance.DeleteDownloadByPanel(info.ID);
			SlotDB.Instance.DeleteSlotsByPanel(info.ID);
			Delete("Panels", "ID = @p0", info.ID);
			Changed(EntityAction.Delete, info);
		}

		internal void DeletePanelsByNet(int net)
		{
			foreach (BasePanelInfo panel in GetFullPanelsByNet(net))
				DeletePanel(panel);
		}

		/// <summary>
		/// Disables every panel while the server handles them from elsewhere (bHandling), and
		/// enables them all again after.
		/// </summary>
		public void PanelsDisabled(bool bHandling)
		{
			BasePanelInfo[] panels = GetPanels().Where(p => p.bEnabled == bHandling).ToArray();
			foreach (BasePanelInfo panel in panels)
			{
				panel.bEnabled = !bHandling;
				Store(panel);
			}
			Changed(EntityAction.Update, panels);
		}

		public void PanelDisabledByID(int id)
		{
			BasePanelInfo panel = ChangeStored(id, p => p.bEnabled = false);
			Changed(EntityAction.Update, panel);
		}

		/// <summary>
		/// Disables the extension boards on the network of an AC-825 panel.
		/// </summary>
		public void DisablePanelsExtensionsBy825(BasePanelInfo info)
		{
			BasePanelInfo[] boards = GetFullPanelsByNet(info.IdNetwork).Where(p => p is PanelExt825Info && p.bEnabled).ToArray();
			foreach (BasePanelInfo board in boards)
			{
				board.bEnabled = false;
				Store(board);
			}
			Changed(EntityAction.Update, boards);
		}

		/// <summary>
		/// Stores the state the panel reported (wStatus).
		/// </summary>
		public void UpdatePanelStatus(BasePanelInfo info)
		{
			ChangeStored(info.ID, panel => panel.wStatus = info.wStatus);
		}

		/// <summary>
		/// Stores the number of the last event read from the panel and the full-upload number.
		/// </summary>
		public void UpdateEventNum(int pnlid, int evntnum, int fullupload)
		{
			ChangeStored(pnlid, panel =>
			{
				panel.iEventNum = evntnum;
				panel.iFullUploadNum = fullupload;
			});
		}

		/// <summary>
		/// Stores the full-upload number of the panel.
		/// </summary>
		public void UpdateEventNum(int pnlid, int fullupload)
		{
			ChangeStored(pnlid, panel => panel.iFullUploadNum = fullupload);
		}

		/// <summary>
		/// Stores the number of the last event read for each panel (panel id, event number).
		/// </summary>
		public void MassUpdateEventNum(Dictionary<int, int> dct)
		{
			foreach (KeyValuePair<int, int> num in dct)
				Change<BasePanelInfo>("Panels", num.Key, panel => panel.iEventNum = num.Value);
		}

		public void UpdatePanelClock(int pnlid, DateTime dtPanelClock)
		{
			ChangeStored(pnlid, panel => panel.dtPanelClock = dtPanelClock);
		}

		/// <summary>
		/// Hands a manual operation to the panel's network through PanelManualOperate
		/// (entArr: the panel, the operation). False when the panel is not stored.
		/// </summary>
		public bool ManualOperaionPanel(int pnlid, ManualOperaionInfo op)
		{
			BasePanelInfo panel = GetPanelsById(pnlid);
			if (panel == null)
				return false;
			PanelManualOperate?.Invoke(this, new EntityEventArgs(new BaseEntityInfo[] { panel, op }, pnlid));
			return true;
		}

		/// <summary>
		/// Asks a panel, as a client gives it, to test its connection (PanelTested).
		/// </summary>
		public void TestPanel(BasePanelInfo info)
		{
			PanelTested?.Invoke(this, new EntityEventArgs(info));
		}

		/// <summary>
		/// Asks a panel, as a client gives it, to search its extensions (_evManualExtensionSearch).
		/// </summary>
		public void SearchExtensionManual(BasePanelInfo info)
		{
			_evManualExtensionSearch?.Invoke(this, new EntityEventArgs(info));
		}

		/// <summary>
		/// A panel was operated by hand (doors, outputs) from a client.
		/// </summary>
		public event EventHandler<EntityEventArgs> PanelManualOperate;

		/// <summary>
		/// A panel was asked to test its connection.
		/// </summary>
		public event EventHandler<EntityEventArgs> PanelTested;

		/// <summary>
		/// A search for a panel's extensions was asked for by hand.
		/// </summary>
		public event EventHandler<EntityEventArgs> _evManualExtensionSearch;
	}
}
