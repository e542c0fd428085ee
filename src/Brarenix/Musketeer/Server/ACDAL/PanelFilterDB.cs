using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The events each panel is told not to report. A change queues the panel's whole filter for
	/// its network.
	/// </summary>
	public class PanelFilterDB : BaseDB<PanelFilterDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("PanelFilters", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("PanelFilters");
		}

		public PanelFilterInfo[] GetPanelsFilter()
		{
			return Select<PanelFilterInfo>("PanelFilters");
		}

		public PanelFilterInfo[] GetFilterByIdPanel(int IdPanel)
		{
			return Select<PanelFilterInfo>("PanelFilters", "IdPanel = @p0", IdPanel);
		}

		public PanelFilterInfo GetFilterByID(int IdFilter)
		{
			return SelectById<PanelFilterInfo>("PanelFilters", IdFilter);
		}

		private void Store(PanelFilterInfo info)
		{
			Save("PanelFilters", info, "IdPanel", info.IdPanel);
		}

		private void Changed(int idPanel, EntityAction action, params PanelFilterInfo[] filters)
		{
			DownloadDB.Instance.InsertPanelDownloads(idPanel, new DownloadInfo(0, 0, AC215Commands.UpdateEventFilter, 0));
			OnEntityChanged(new EntitiesChangedEventArgs(filters, EntityType.PanelFilter, action));
		}

		/// <summary>
		/// Stores a new filtered event of a panel and returns its id.
		/// </summary>
		public int InsertFilter(PanelFilterInfo PanelFilter)
		{
			PanelFilter.ID = 0;
			Store(PanelFilter);
			Changed(PanelFilter.IdPanel, EntityAction.Insert, PanelFilter);
			return PanelFilter.ID;
		}

		/// <summary>
		/// Stores filtered events of a panel and returns them with their ids.
		/// </summary>
		public PanelFilterInfo[] InsertFilterArray(PanelFilterInfo[] PanelFilter, int panelID)
		{
			foreach (PanelFilterInfo filter in PanelFilter)
			{
				filter.ID = 0;
				filter.IdPanel = panelID;
				Store(filter);
			}
			Changed(panelID, EntityAction.Insert, PanelFilter);
			return PanelFilter;
		}

		/// <summary>
		/// Makes these the filtered events of a panel.
		/// </summary>
		internal void ReplaceFilters(PanelFilterInfo[] filters, int panelID)
		{
			Delete("PanelFilters", "IdPanel = @p0", panelID);
			foreach (PanelFilterInfo filter in filters)
			{
				filter.ID = 0;
				filter.IdPanel = panelID;
				Store(filter);
			}
		}

		public void UpdateFilter(PanelFilterInfo panelFilter)
		{
			if (GetFilterByID(panelFilter.ID) == null)
				throw new ArgumentException("No panel filter " + panelFilter.ID);
			Store(panelFilter);
			Changed(panelFilter.IdPanel, EntityAction.Update, panelFilter);
		}

		public void DeleteFilter(long AutoNum)
		{
			PanelFilterInfo filter = GetFilterByID((int)AutoNum);
			if (filter == null)
				return;
			Delete("PanelFilters", "ID = @p0", AutoNum);
			Changed(filter.IdPanel, EntityAction.Delete, filter);
		}

		public void DeleteFilterByPanel(int IdPanel)
		{
			Delete("PanelFilters", "IdPanel = @p0", IdPanel);
		}
	}
}
