/*
 * Declares the LprServers entity table and gives out free ids for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The licence-plate recognition servers.
	/// </summary>
	public class LprServerDB : BaseDB<LprServerDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("LprServers") }; }
		}

		public override int GetFreeID()
		{
			// The name passed here must match the table the schema declares.
			return FreeId("LprServers");
		}
	}
}
