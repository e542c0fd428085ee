using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The members of the output groups: each row an output (IdInOut) of a panel in a group (IdInOutGroup: the group's id, which is also its number in the panel's group commands).
	/// </summary>
	public class OutputPanelDB : BaseDB<OutputPanelDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("OutputPanels", "IdPanel INTEGER NOT NULL", "IdInOut INTEGER NOT NULL", "IdInOutGroup INTEGER NOT NULL") }; }
		}

		private void Save(InOutPanelInfo info)
		{
			Save("OutputPanels", info, "IdPanel", info.IdPanel, "IdInOut", info.IdInOut, "IdInOutGroup", info.IdInOutGroup);
		}

		/// <summary>
		/// The members a panel's group command sends: those of the groups tmp + 1 to
		/// tmp + 64 (a command carries 64 groups) of panel pnl (0: of every panel), and of group
		/// record only when record is above 0.
		/// </summary>
		public InOutPanelInfo[] GetOutputForCommand(int tmp, int pnl, int record)
		{
			return GetOutputPanels().Where(o => (pnl == 0 || o.IdPanel == pnl) && o.IdInOutGroup > tmp && o.IdInOutGroup <= tmp + 64 &&
				(record <= 0 || o.IdInOutGroup == record)).ToArray();
		}

		public InOutPanelInfo[] GetOutputPanels()
		{
			return Select<InOutPanelInfo>("OutputPanels");
		}

		public InOutPanelInfo[] GetOutputPanelByGroup(int grp)
		{
			return Select<InOutPanelInfo>("OutputPanels", "IdInOutGroup = @p0", grp);
		}

		public InOutPanelInfo[] GetOutputPanelByGroupPanel(int pnl, int grp)
		{
			return Select<InOutPanelInfo>("OutputPanels", "IdPanel = @p0 AND IdInOutGroup = @p1", pnl, grp);
		}

		public InOutPanelInfo[] GetOutputPanelsByPanel(int pnl)
		{
			return Select<InOutPanelInfo>("OutputPanels", "IdPanel = @p0", pnl);
		}

		public void DeleteOutputPanel(int outnum)
		{
			InOutPanelInfo row = SelectById<InOutPanelInfo>("OutputPanels", outnum);
			Delete("OutputPanels", "ID = @p0", outnum);
			if (row != null)
				QueueGroups(row);
		}

		/// <summary>
		/// Queues for its panel the block of 64 output groups (DownloadInfo.iTemp1: 0 or 64) that a
		/// row belongs to.
		/// </summary>
		private static void QueueGroups(InOutPanelInfo row)
		{
			DownloadDB.Instance.InsertPanelDownloads(row.IdPanel,
				new DownloadInfo(0, 0, AC215Commands.UpdateLinkGroups, 0, InputPanelDB.Block(row.IdInOutGroup), 0));
		}

		public void DeleteOutputPanelByPanel(int pnl)
		{
			Delete("OutputPanels", "IdPanel = @p0", pnl);
		}

		internal void DeleteOutputPanelByGroup(int grp)
		{
			InOutPanelInfo[] rows = GetOutputPanelByGroup(grp);
			Delete("OutputPanels", "IdInOutGroup = @p0", grp);
			foreach (InOutPanelInfo row in rows)
				QueueGroups(row);
		}

		public void InsertOutputPanel(InOutPanelInfo info)
		{
			info.ID = 0;
			Save(info);
			QueueGroups(info);
		}

		/// <summary>
		/// Adds the members insert and removes the members delete (by id), in one call.
		/// </summary>
		public void ChangeOutputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
		{
			foreach (InOutPanelInfo info in delete ?? new InOutPanelInfo[0])
				DeleteOutputPanel(info.ID);
			foreach (InOutPanelInfo info in insert ?? new InOutPanelInfo[0])
				InsertOutputPanel(info);
		}
	}
}
