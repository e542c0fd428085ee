using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The holidays.
	/// </summary>
	public class HolidayDB : BaseDB<HolidayDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Holidays") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Holidays");
		}
	}
}
