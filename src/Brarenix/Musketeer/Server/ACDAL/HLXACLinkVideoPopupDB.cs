using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The videos the workstations pop up when an HLX access-control link fires.
	/// </summary>
	public class HLXACLinkVideoPopupDB : BaseDB<HLXACLinkVideoPopupDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HLXACLinkVideoPopups", "IdLink INTEGER NOT NULL", "tPCName TEXT NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HLXACLinkVideoPopups");
		}

		private void Store(HLXACLinkVideoPopupInfo info)
		{
			Save("HLXACLinkVideoPopups", info, "IdLink", info.IdLink, "tPCName", info.tPCName ?? string.Empty);
		}

		public HLXACLinkVideoPopupInfo[] GetHLXACLinkVideoPopupInfoLinkId(int linkid)
		{
			return Select<HLXACLinkVideoPopupInfo>("HLXACLinkVideoPopups", "IdLink = @p0", linkid);
		}

		/// <summary>
		/// The pop-up of a link on a workstation (its name compared without regard to case), or null.
		/// </summary>
		public HLXACLinkVideoPopupInfo GetHLXACLinkVideoPopupInfoLinkIdPC(int linkid, string pc)
		{
			return Select<HLXACLinkVideoPopupInfo>("HLXACLinkVideoPopups", "IdLink = @p0 AND tPCName = @p1 COLLATE NOCASE", linkid, pc ?? string.Empty).FirstOrDefault();
		}

		/// <summary>
		/// Stores a new pop-up; returns it with its id.
		/// </summary>
		public HLXACLinkVideoPopupInfo InsertHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
		{
			info.ID = 0;
			Store(info);
			return info;
		}

		public void UpdateHLXACLinkVideoPopupInfo(HLXACLinkVideoPopupInfo info)
		{
			if (SelectById<HLXACLinkVideoPopupInfo>("HLXACLinkVideoPopups", info.ID) == null)
				throw new ArgumentException("No HLX video pop-up " + info.ID);
			Store(info);
		}

		/// <summary>
		/// Deletes the pop-ups of a link on every workstation.
		/// </summary>
		public void DeleteHLXACLinkVideoPopupInfoLinkId(int id)
		{
			Delete("HLXACLinkVideoPopups", "IdLink = @p0", id);
		}

		/// <summary>
		/// Deletes the pop-up of a link on one workstation.
		/// </summary>
		public void DeleteHLXACLinkVideoPopupInfoLinkIdPC(int id, string pc)
		{
			Delete("HLXACLinkVideoPopups", "IdLink = @p0 AND tPCName = @p1 COLLATE NOCASE", id, pc ?? string.Empty);
		}
	}
}
