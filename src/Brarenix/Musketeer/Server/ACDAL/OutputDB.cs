using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The outputs of the panels.
	/// </summary>
	public class OutputDB : BaseDB<OutputDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Outputs", "IdPanel INTEGER NOT NULL", "IdInOut INTEGER NOT NULL") }; }
		}

		public InOutInfo GetOutputById(long id)
		{
			return SelectById<InOutInfo>("Outputs", id);
		}

		/// <summary>
		/// The description of output number outputnum of a panel, null for none.
		/// </summary>
		public string GetOutputDescById(int outputnum, int pnlid)
		{
			InOutInfo output = Select<InOutInfo>("Outputs", "IdPanel = @p0 AND IdInOut = @p1", pnlid, outputnum).FirstOrDefault();
			return output == null ? null : output.tDesc;
		}

		public InOutInfo[] GetOutputs()
		{
			return Select<InOutInfo>("Outputs");
		}

		public InOutInfo[] GetOutputsByPanel(int pnlid)
		{
			return Select<InOutInfo>("Outputs", "IdPanel = @p0", pnlid);
		}

		public InOutInfo[] GetOutputsByNetwork(int idNet)
		{
			var panels = new HashSet<int>(PanelsDB.Instance.GetFullPanelsByNet(idNet).Select(p => p.ID));
			return GetOutputs().Where(o => panels.Contains(o.IdPanel)).ToArray();
		}

		/// <summary>
		/// The outputs that belong to an output group on their panels.
		/// </summary>
		public InOutInfo[] GetOutputsByGroup(int grp)
		{
			var members = new HashSet<Tuple<int, int>>(OutputPanelDB.Instance.GetOutputPanelByGroup(grp).Select(m => Tuple.Create(m.IdPanel, m.IdInOut)));
			return GetOutputs().Where(o => members.Contains(Tuple.Create(o.IdPanel, o.IdInOut))).ToArray();
		}

		/// <summary>
		/// The outputs of a panel of the given kinds.
		/// </summary>
		public InOutInfo[] GetOutputsByType(eInOutType[] types, int pnlid)
		{
			return GetOutputsByPanel(pnlid).Where(o => types.Contains(o.eTypeFunction)).ToArray();
		}

		private InOutInfo GetOutput(int outputnum, int pnlid)
		{
			return Select<InOutInfo>("Outputs", "IdPanel = @p0 AND IdInOut = @p1", pnlid, outputnum).FirstOrDefault();
		}

		private void Store(InOutInfo info)
		{
			info.eTypeFunction = eInOutType.Output;
			Save("Outputs", info, "IdPanel", info.IdPanel, "IdInOut", info.IdInOut);
		}

		/// <summary>
		/// Queues the outputs of an AC-825 panel for its network (the AC-215 protocol sends outputs
		/// with the doors only) and tells clients.
		/// </summary>
		private void Changed(InOutInfo info, EntityAction action)
		{
			BasePanelInfo panel = PanelsDB.Instance.GetPanelsById(info.IdPanel);
			if (panel is Ac825PanelInfo || panel is PanelExt825Info)
				DownloadDB.Instance.InsertPanelDownloads(panel.ID, new DownloadInfo(0, 0, AC215Commands.CMD_UPDATE_OUTPUTS_DEFINITIONS, 0));
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Output, action));
		}

		/// <summary>
		/// Stores a new output of a panel.
		/// </summary>
		public void InsertOutput(InOutInfo info)
		{
			if (GetOutput(info.IdInOut, info.IdPanel) != null)
				throw new ArgumentException("Panel " + info.IdPanel + " has an output " + info.IdInOut + " already");
			info.ID = 0;
			Store(info);
			Changed(info, EntityAction.Insert);
		}

		public void UpdateOutput(InOutInfo info)
		{
			if (GetOutputById(info.ID) == null)
				throw new ArgumentException("No output " + info.ID);
			Store(info);
			Changed(info, EntityAction.Update);
		}

		/// <summary>
		/// Stores the state the panel reported for an output (wStatus, wStatusManual).
		/// </summary>
		public void UpdateOutputStatus(InOutInfo info)
		{
			InOutInfo output = GetOutputById(info.ID);
			if (output == null)
				return;
			output.wStatus = info.wStatus;
			output.wStatusManual = info.wStatusManual;
			Store(output);
		}

		/// <summary>
		/// Deletes an output of a panel (by its number).
		/// </summary>
		public void DeleteOutput(int output, int pnl)
		{
			InOutInfo info = GetOutput(output, pnl);
			if (info == null)
				return;
			Delete("Outputs", "ID = @p0", info.ID);
			Changed(info, EntityAction.Delete);
		}

		public void DeleteOutputByPanel(int pnl)
		{
			InOutInfo[] outputs = GetOutputsByPanel(pnl);
			Delete("Outputs", "IdPanel = @p0", pnl);
			if (outputs.Length > 0)
				OnEntityChanged(new EntitiesChangedEventArgs(outputs, EntityType.Output, EntityAction.Delete));
		}
	}
}
