/*
 * Stores which panel outputs belong to each licence-plate camera. PanelId and LPRCameraId are
 * table columns, so rows can be read by camera and deleted by panel or by camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The outputs the licence-plate cameras open.
	/// </summary>
	public class LPROutputDB : BaseDB<LPROutputDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("LPROutputs", "PanelId INTEGER NOT NULL", "LPRCameraId INTEGER NOT NULL") }; }
		}

		public LPROutputInfo[] GetLPROutputByLPRCameraId(int LPRCameraId)
		{
			return Select<LPROutputInfo>("LPROutputs", "LPRCameraId = @p0", LPRCameraId);
		}

		public void InsertLPROutput(LPROutputInfo[] LPROutput)
		{
			// Each output has its ID cleared and is saved on its own, with PanelId and LPRCameraId
			// passed as column values; an empty array saves nothing.
			foreach (LPROutputInfo info in LPROutput)
			{
				info.ID = 0;
				Save("LPROutputs", info, "PanelId", info.PanelId, "LPRCameraId", info.LPRCameraId);
			}
		}

		public void DeleteLPROutputByPanelId(int outnum)
		{
			// The argument is compared with the PanelId column, so every output row of that panel
			// is removed.
			Delete("LPROutputs", "PanelId = @p0", outnum);
		}

		public void DeleteLPROutputbyCameraId(int outnum)
		{
			Delete("LPROutputs", "LPRCameraId = @p0", outnum);
		}
	}
}
