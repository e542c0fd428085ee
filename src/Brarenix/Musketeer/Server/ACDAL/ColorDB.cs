using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The colours of the events in the client programs: one record.
	/// </summary>
	public class ColorDB : BaseDB<ColorDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Colors") }; }
		}

		/// <summary>
		/// The colours; until some are stored: granted green, denied red, alarm orange, system black.
		/// </summary>
		public ColorInfo GetColor()
		{
			return SelectById<ColorInfo>("Colors", 1) ?? new ColorInfo
			{
				ID = 1,
				cAccessGranted = unchecked((int)0xFF008000),
				cAccessDenied = unchecked((int)0xFFFF0000),
				cAlarm = unchecked((int)0xFFFFA500),
				cSystem = unchecked((int)0xFF000000)
			};
		}

		public void UpdateColor(ColorInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));
			info.ID = 1;
			Save("Colors", info);
		}
	}
}
