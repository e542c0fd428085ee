using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Which inputs of which panels belong to which input group (InOutPanelInfo: IdPanel, the
	/// input's number IdInOut, the group IdInOutGroup). A panel takes its groups in two blocks of
	/// 64 (from group 1 and from group 65); its network sends one block a job (DownloadInfo.iTemp1:
	/// 0 or 64).
	/// </summary>
	public class InputPanelDB : BaseDB<InputPanelDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("InputPanels", "IdPanel INTEGER NOT NULL", "IdInOut INTEGER NOT NULL", "IdInOutGroup INTEGER NOT NULL") }; }
		}

		public InOutPanelInfo[] GetInputPanels()
		{
			return Select<InOutPanelInfo>("InputPanels");
		}

		public InOutPanelInfo[] GetInputPanelByGroup(int grp)
		{
			return Select<InOutPanelInfo>("InputPanels", "IdInOutGroup = @p0", grp);
		}

		public InOutPanelInfo[] GetInputPanelByGroupPanel(int pnl, int grp)
		{
			return Select<InOutPanelInfo>("InputPanels", "IdPanel = @p0 AND IdInOutGroup = @p1", pnl, grp);
		}

		public InOutPanelInfo[] GetInputPanelByPanel(int pnl)
		{
			return Select<InOutPanelInfo>("InputPanels", "IdPanel = @p0", pnl);
		}

		/// <summary>
		/// The rows one job sends: those of the block of 64 groups after tmp, of a panel (0: of
		/// every panel), and of group record only when record is above 0.
		/// </summary>
		public InOutPanelInfo[] GetInputForCommand(int tmp, int pnl, int record)
		{
			return GetInputPanels().Where(i => (pnl == 0 || i.IdPanel == pnl) && i.IdInOutGroup > tmp && i.IdInOutGroup <= tmp + 64 &&
				(record <= 0 || i.IdInOutGroup == record)).ToArray();
		}

		/// <summary>
		/// Stores a row and queues the panel's block of groups for it.
		/// </summary>
		public void InsertInputPanel(InOutPanelInfo info)
		{
			ChangeInputPanels(new[] { info }, null);
		}

		/// <summary>
		/// Deletes and stores rows, then queues the block of groups of each panel they concern.
		/// </summary>
		public void ChangeInputPanels(InOutPanelInfo[] insert, InOutPanelInfo[] delete)
		{
			var changed = new List<InOutPanelInfo>();
			foreach (InOutPanelInfo info in delete ?? new InOutPanelInfo[0])
			{
				Delete("InputPanels", "ID = @p0", info.ID);
				changed.Add(info);
			}
			foreach (InOutPanelInfo info in insert ?? new InOutPanelInfo[0])
			{
				info.ID = 0;
				Save("InputPanels", info, "IdPanel", info.IdPanel, "IdInOut", info.IdInOut, "IdInOutGroup", info.IdInOutGroup);
				changed.Add(info);
			}
			QueueGroups(changed);
		}

		internal static void QueueGroups(IEnumerable<InOutPanelInfo> rows)
		{
			foreach (IGrouping<int, InOutPanelInfo> panel in rows.GroupBy(r => r.IdPanel))
				DownloadDB.Instance.InsertPanelDownloads(panel.Key, panel.Select(r => Block(r.IdInOutGroup)).Distinct()
					.Select(block => new DownloadInfo(0, 0, AC215Commands.UpdateInputGroups, 0, block, 0)).ToArray());
		}

		/// <summary>
		/// The block of 64 groups a group is sent in: 0 for groups 1 to 64, 64 for 65 to 128.
		/// </summary>
		internal static int Block(int group)
		{
			return group > 64 ? 64 : 0;
		}

		public void DeleteInputPanelByPanel(int pnl)
		{
			Delete("InputPanels", "IdPanel = @p0", pnl);
		}

		internal void DeleteInputPanel(int pnl, int input)
		{
			InOutPanelInfo[] rows = Select<InOutPanelInfo>("InputPanels", "IdPanel = @p0 AND IdInOut = @p1", pnl, input);
			Delete("InputPanels", "IdPanel = @p0 AND IdInOut = @p1", pnl, input);
			QueueGroups(rows);
		}

		internal void DeleteInputPanelByGroup(int grp)
		{
			InOutPanelInfo[] rows = GetInputPanelByGroup(grp);
			Delete("InputPanels", "IdInOutGroup = @p0", grp);
			QueueGroups(rows);
		}
	}
}
