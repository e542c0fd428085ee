using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The inputs of the panels, each under its number on its panel (InOutInfo.IdInOut). The input
	/// of a door's number on the door's panel is the door's input.
	/// </summary>
	public class InputDB : BaseDB<InputDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Inputs", "IdPanel INTEGER NOT NULL", "IdInOut INTEGER NOT NULL") }; }
		}

		public InOutInfo GetInputById(long id)
		{
			return SelectById<InOutInfo>("Inputs", id);
		}

		public InOutInfo[] GetInputs()
		{
			return Select<InOutInfo>("Inputs");
		}

		public InOutInfo[] GetInputsByPanel(int pnl)
		{
			return Select<InOutInfo>("Inputs", "IdPanel = @p0", pnl);
		}

		private InOutInfo GetInput(int inputnum, int pnlid)
		{
			return Select<InOutInfo>("Inputs", "IdPanel = @p0 AND IdInOut = @p1", pnlid, inputnum).FirstOrDefault();
		}

		/// <summary>
		/// The description of an input of a panel, or null.
		/// </summary>
		public string GetInputDescById(int inputnum, int pnlid)
		{
			InOutInfo input = GetInput(inputnum, pnlid);
			return input == null ? null : input.tDesc;
		}

		/// <summary>
		/// The inputs that belong to an input group on their panels.
		/// </summary>
		public InOutInfo[] GetInputsByGroup(int grp)
		{
			var members = new HashSet<Tuple<int, int>>(InputPanelDB.Instance.GetInputPanelByGroup(grp).Select(m => Tuple.Create(m.IdPanel, m.IdInOut)));
			return GetInputs().Where(i => members.Contains(Tuple.Create(i.IdPanel, i.IdInOut))).ToArray();
		}

		/// <summary>
		/// The inputs of a panel of the given kinds.
		/// </summary>
		public InOutInfo[] GetInputsByType(eInOutType[] types, int pnl)
		{
			return GetInputsByPanel(pnl).Where(i => types.Contains(i.eTypeFunction)).ToArray();
		}

		/// <summary>
		/// The numbers of the inputs of a panel that watch a door (DoorInfo.Input425Monitor).
		/// </summary>
		public int[] GetInput425MonitorByPanel(int idPanel)
		{
			return DoorsDB.Instance.GetDoorsByPanel(idPanel).Where(d => d.Input425Monitor).Select(d => d.wDoorNumber).OrderBy(n => n).ToArray();
		}

		/// <summary>
		/// The door an input watches, or 0.
		/// </summary>
		public int GetDoorID(int id)
		{
			InOutInfo input = GetInputById(id);
			DoorInfo door = input == null ? null : DoorsDB.Instance.GetDoorBySlot((byte)input.IdInOut, input.IdPanel);
			return door == null ? 0 : door.ID;
		}

		/// <summary>
		/// The input that watches a door, or null.
		/// </summary>
		public InOutInfo GetInputByDoorId(int doorid)
		{
			DoorInfo door = DoorsDB.Instance.GetDoorById(doorid);
			return door == null ? null : GetInput(door.wDoorNumber, door.IdPanel);
		}

		private void Store(InOutInfo info)
		{
			info.eTypeFunction = eInOutType.Input;
			Save("Inputs", info, "IdPanel", info.IdPanel, "IdInOut", info.IdInOut);
		}

		private void Changed(InOutInfo info, EntityAction action)
		{
			DownloadDB.Instance.InsertPanelDownloads(info.IdPanel, new DownloadInfo(0, 0, AC215Commands.UpdateInputsConfigurations, 0));
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Input, action));
		}

		/// <summary>
		/// Stores a new input of a panel and queues the panel's inputs for it.
		/// </summary>
		public void InsertInput(InOutInfo info)
		{
			if (GetInput(info.IdInOut, info.IdPanel) != null)
				throw new ArgumentException("Panel " + info.IdPanel + " has an input " + info.IdInOut + " already");
			info.ID = 0;
			Store(info);
			Changed(info, EntityAction.Insert);
		}

		/// <summary>
		/// Stores an input's settings and queues the panel's inputs for it.
		/// </summary>
		public void UpdateInput(InOutInfo info)
		{
			if (GetInputById(info.ID) == null)
				throw new ArgumentException("No input " + info.ID);
			Store(info);
			Changed(info, EntityAction.Update);
		}

		/// <summary>
		/// Stores the state the panel reported for an input (wStatus, wStatusManual).
		/// </summary>
		public void UpdateInputStatus(InOutInfo inout)
		{
			InOutInfo input = GetInputById(inout.ID);
			if (input == null)
				return;
			input.wStatus = inout.wStatus;
			input.wStatusManual = inout.wStatusManual;
			Store(input);
		}

		/// <summary>
		/// Deletes an input of a panel, with its group rows, and queues the panel's inputs.
		/// </summary>
		public void DeleteInput(int inp, int pnl)
		{
			InOutInfo input = GetInput(inp, pnl);
			if (input == null)
				return;
			Delete("Inputs", "ID = @p0", input.ID);
			InputPanelDB.Instance.DeleteInputPanel(pnl, inp);
			Changed(input, EntityAction.Delete);
		}

		public void DeleteInputByPanel(int pnl)
		{
			InOutInfo[] inputs = GetInputsByPanel(pnl);
			Delete("Inputs", "IdPanel = @p0", pnl);
			if (inputs.Length > 0)
				OnEntityChanged(new EntitiesChangedEventArgs(inputs, EntityType.Input, EntityAction.Delete));
		}
	}
}
