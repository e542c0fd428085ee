/*
 * Keeps the links between HLX panels and access-control panels in HLXACLinks, with both panel ids
 * also written to their own columns so the links can be found from either side. Insert and update
 * both go through Store, which keeps those columns in step with the object. Deleting a link first
 * removes its video pop-ups through HLXACLinkVideoPopupDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The links between HLX alarm panels and access-control panels.
	/// </summary>
	public class HLXACLinkDB : BaseDB<HLXACLinkDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("HLXACLinks", "IdHlxPanel INTEGER NOT NULL", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("HLXACLinks");
		}

		private void Store(HLXACLinkInfo info)
		{
			// The two panel ids are passed as column values; GetHLXACLinkInfoByHlxPanel and
			// GetHLXACLinkInfoByPanel filter on these columns.
			Save("HLXACLinks", info, "IdHlxPanel", info.IdHlxPanel, "IdPanel", info.IdPanel);
		}

		public HLXACLinkInfo[] GetHLXACLinkInfos()
		{
			return Select<HLXACLinkInfo>("HLXACLinks");
		}

		public HLXACLinkInfo[] GetHLXACLinkInfoByHlxPanel(int panelid)
		{
			return Select<HLXACLinkInfo>("HLXACLinks", "IdHlxPanel = @p0", panelid);
		}

		public HLXACLinkInfo[] GetHLXACLinkInfoByPanel(int panelid)
		{
			return Select<HLXACLinkInfo>("HLXACLinks", "IdPanel = @p0", panelid);
		}

		public HLXACLinkInfo GetHLXACLinkInfoByID(int id)
		{
			return SelectById<HLXACLinkInfo>("HLXACLinks", id);
		}

		/// <summary>
		/// Stores a new link; returns it with its id.
		/// </summary>
		public HLXACLinkInfo InsertHLXACLinkInfo(HLXACLinkInfo info)
		{
			info.ID = 0;
			Store(info);
			return info;
		}

		public HLXACLinkInfo UpdateHLXACLinkInfo(HLXACLinkInfo info)
		{
			// An unknown id throws, so an update never creates a link.
			if (GetHLXACLinkInfoByID(info.ID) == null)
				throw new ArgumentException("No HLX link " + info.ID);
			Store(info);
			return info;
		}

		/// <summary>
		/// Deletes a link with the video pop-ups it opens.
		/// </summary>
		public void DeleteHLXACLinkInfo(int id)
		{
			// The pop-ups, keyed by IdLink, go first so none keep the id of a removed link.
			HLXACLinkVideoPopupDB.Instance.DeleteHLXACLinkVideoPopupInfoLinkId(id);
			Delete("HLXACLinks", "ID = @p0", id);
		}
	}
}
