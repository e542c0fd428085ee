using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The groups of readers and the panels' parts in them, each kept in the table of its entity
	/// type (GetFreeID&lt;ReaderGroupInfo&gt;, GetFreeID&lt;ReaderPanelInfo&gt;).
	/// </summary>
	public class ReaderGroupDB : BaseDB<ReaderGroupDB>
	{
	}
}
