using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The HLX alarm panels.
	/// </summary>
	public class HlxPanelDB : BaseDB<HlxPanelDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HlxPanels") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HlxPanels");
		}
	}
}
