using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The run settings: one row for the installation, and one more for each PC that keeps
	/// settings of its own (keyed by the PC's name; the installation's row has an empty name).
	/// </summary>
	public class RunDB : BaseDB<RunDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Run", "PcName TEXT NOT NULL DEFAULT ''") }; }
		}

		/// <summary>
		/// Raised after run settings were written, with the settings.
		/// </summary>
		public event EventHandler<EntityEventArgs> RunInfoChanged;

		/// <summary>
		/// The installation's run settings, or null when the database has none yet.
		/// </summary>
		public RunInfo GetRun()
		{
			return Select<RunInfo>("Run", "PcName = ''").FirstOrDefault();
		}

		/// <summary>
		/// The run settings of a PC; the installation's when the PC has none of its own.
		/// </summary>
		public RunInfo GetRunWithPcName(string pcname)
		{
			return Select<RunInfo>("Run", "PcName = @p0", pcname ?? string.Empty).FirstOrDefault() ?? GetRun();
		}

		/// <summary>
		/// Writes run settings: the installation's when pcname is empty, else that PC's. Raises
		/// RunInfoChanged.
		/// </summary>
		public void UpdateRun(RunInfo info, string pcname)
		{
			pcname = pcname ?? string.Empty;
			RunInfo current = Select<RunInfo>("Run", "PcName = @p0", pcname).FirstOrDefault();
			info.ID = current != null ? current.ID : 0;
			Save("Run", info, "PcName", pcname);
			RunInfoChanged?.Invoke(this, new EntityEventArgs(info, info.ID));
		}
	}
}
