using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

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
	}
}
