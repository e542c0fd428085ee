using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The extra actions the server runs on its own (e.g. export of the filtered visitor list).
	/// An action is due (DoAction) once a day: when it did not run yet today.
	/// </summary>
	public class ExtraActionDB : BaseDB<ExtraActionDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ExtraActions") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("ExtraActions");
		}

		public ExtraActionInfo[] GetExtraActions()
		{
			ExtraActionInfo[] infos = Select<ExtraActionInfo>("ExtraActions");
			foreach (ExtraActionInfo info in infos)
				info.DoAction = info.dtLastAction.Date < DateTime.Today;
			return infos;
		}

		/// <summary>
		/// Stores an action, new or changed; returns its id.
		/// </summary>
		public int UpdateExtraAction(ExtraActionInfo info)
		{
			return Save("ExtraActions", info);
		}
	}
}
