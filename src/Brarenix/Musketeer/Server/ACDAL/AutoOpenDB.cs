using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The users whose passage opens a door and leaves it open.
	/// </summary>
	public class AutoOpenDB : BaseDB<AutoOpenDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("AutoOpen", "IdEmployee INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The auto open of a user, or null.
		/// </summary>
		public AutoOpenInfo GetAutoOpenByEmployee(int empid)
		{
			return Select<AutoOpenInfo>("AutoOpen", "IdEmployee = @p0", empid).FirstOrDefault();
		}

		/// <summary>
		/// Stores the auto open of a user (IdEmployee), in place of the one stored before.
		/// </summary>
		public void UpdateAutoOpen(AutoOpenInfo info)
		{
			info.ID = GetAutoOpenByEmployee(info.IdEmployee)?.ID ?? 0;
			Save("AutoOpen", info, "IdEmployee", info.IdEmployee);
		}
	}
}
