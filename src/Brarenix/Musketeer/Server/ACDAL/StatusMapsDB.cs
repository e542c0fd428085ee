using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The status maps, the items placed on them and their background images. Maps nest under a parent map (0 for a top map).
	/// </summary>
	public class StatusMapsDB : BaseDB<StatusMapsDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("StatusMaps", "IdMapParent INTEGER NOT NULL", "IdOperator INTEGER NOT NULL"),
					EntityTable("StatusMapItems", "IdStatusMap INTEGER NOT NULL"),
					"CREATE TABLE IF NOT EXISTS StatusMapImages (ID INTEGER PRIMARY KEY, Image BLOB NOT NULL)"
				};
			}
		}

		/// <summary>
		/// The smallest id from 1 that no status map holds yet.
		/// </summary>
		public int GetFreeIdStatusMap()
		{
			return FreeId("StatusMaps");
		}

		/// <summary>
		/// Stores a map without its items and child maps, which are kept apart.
		/// </summary>
		private int SaveMap(StatusMapInfo info)
		{
			StatusMapItemInfo[] items = info.Items;
			StatusMapInfo[] children = info.Children;
			info.Items = new StatusMapItemInfo[0];
			info.Children = new StatusMapInfo[0];
			try
			{
				return Save("StatusMaps", info, "IdMapParent", info.IdMapParent, "IdOperator", info.IdOperator);
			}
			finally
			{
				info.Items = items ?? new StatusMapItemInfo[0];
				info.Children = children ?? new StatusMapInfo[0];
			}
		}

		private static bool Visible(StatusMapInfo map, int operid)
		{
			return map.IdOperator == 0 || map.IdOperator == operid;
		}

		/// <summary>
		/// The image of this id, null when there is none.
		/// </summary>
		public byte[] GetImage(int id)
		{
			return Scalar("SELECT Image FROM StatusMapImages WHERE ID = @p0", id) as byte[];
		}

		/// <summary>
		/// Stores an image as the background of status map id, in place of its former one, and
		/// returns the image's id.
		/// </summary>
		public int SetImage(int id, byte[] buff)
		{
			StatusMapInfo map = GetStatusMapsByID(id);
			if (map == null)
				throw new ArgumentException("No status map " + id);
			if (buff == null)
				throw new ArgumentNullException(nameof(buff));
			if (map.IdImage > 0)
				Execute("DELETE FROM StatusMapImages WHERE ID = @p0", map.IdImage);
			map.IdImage = Convert.ToInt32(Scalar("SELECT IFNULL(MAX(ID), 0) + 1 FROM StatusMapImages"));
			Execute("INSERT INTO StatusMapImages (ID, Image) VALUES (@p0, @p1)", map.IdImage, buff);
			SaveMap(map);
			return map.IdImage;
		}

		/// <summary>
		/// The background image of status map id, null when it has none.
		/// </summary>
		public byte[] GetStatusMapBackroundImage(int id)
		{
			StatusMapInfo map = GetStatusMapsByID(id);
			return map == null || map.IdImage <= 0 ? null : GetImage(map.IdImage);
		}

		/// <summary>
		/// All maps, without items (the tree of maps).
		/// </summary>
		public StatusMapInfo[] GetStatusMaps()
		{
			return Select<StatusMapInfo>("StatusMaps");
		}

		/// <summary>
		/// One map, without its items.
		/// </summary>
		public StatusMapInfo GetStatusMapsByID(int id)
		{
			return SelectById<StatusMapInfo>("StatusMaps", id);
		}

		/// <summary>
		/// One map with its items.
		/// </summary>
		public StatusMapInfo GetStatusMap(int id)
		{
			StatusMapInfo map = GetStatusMapsByID(id);
			if (map != null)
				map.Items = GetStatusMapItemByStatusMapID(id);
			return map;
		}

		/// <summary>
		/// One map as an operator sees it: with its items and the child maps the operator may see;
		/// null when the operator may not see the map.
		/// </summary>
		public StatusMapInfo GetStatusMapByOperId(int id, int operid)
		{
			StatusMapInfo map = GetStatusMap(id);
			if (map == null || !Visible(map, operid))
				return null;
			map.Children = GetStatusMapsByMapParentIDByOperId(id, operid);
			return map;
		}

		/// <summary>
		/// One map read afresh and expanded as an operator sees it: its items, and the whole tree of
		/// child maps the operator may see, each with its items.
		/// </summary>
		public StatusMapInfo GetStatusMapRenewed(int id, int operid)
		{
			return Expand(GetStatusMap(id), operid, new HashSet<int>());
		}

		private StatusMapInfo Expand(StatusMapInfo map, int operid, HashSet<int> seen)
		{
			if (map == null || !Visible(map, operid) || !seen.Add(map.ID))
				return null;
			map.Children = GetStatusMapsByMapParentID(map.ID)
				.Select(child => Expand(GetStatusMap(child.ID), operid, seen))
				.Where(child => child != null).ToArray();
			return map;
		}

		public StatusMapInfo[] GetStatusMapsByMapParentID(int id)
		{
			return Select<StatusMapInfo>("StatusMaps", "IdMapParent = @p0 AND ID <> @p0", id);
		}

		public StatusMapInfo[] GetStatusMapsByMapParentIDByOperId(int id, int operid)
		{
			return GetStatusMapsByMapParentID(id).Where(map => Visible(map, operid)).ToArray();
		}

		/// <summary>
		/// The child maps of a map; with getdetails, each with its items.
		/// </summary>
		public StatusMapInfo[] GetStatusMapsAndDetailsByMapParentID(int id, bool getdetails)
		{
			StatusMapInfo[] maps = GetStatusMapsByMapParentID(id);
			if (getdetails)
				foreach (StatusMapInfo map in maps)
					map.Items = GetStatusMapItemByStatusMapID(map.ID);
			return maps;
		}

		/// <summary>
		/// A map and every map under it, at any depth, as one list (the map first).
		/// </summary>
		public StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int id)
		{
			var result = new List<StatusMapInfo>();
			var seen = new HashSet<int>();
			StatusMapInfo top = GetStatusMapsByID(id);
			if (top != null)
			{
				result.Add(top);
				seen.Add(id);
			}
			var parents = new Queue<int>();
			parents.Enqueue(id);
			while (parents.Count > 0)
				foreach (StatusMapInfo child in GetStatusMapsByMapParentID(parents.Dequeue()))
					if (seen.Add(child.ID))
					{
						result.Add(child);
						parents.Enqueue(child.ID);
					}
			return result.ToArray();
		}

		/// <summary>
		/// The last known state of each item of a map, by item id.
		/// </summary>
		public Dictionary<int, eInOutStatus> GetStatusMapStatuses(int id)
		{
			return GetStatusMapItemByStatusMapID(id).ToDictionary(item => item.ID, item => item.eStatus);
		}

		public StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int id)
		{
			return Select<StatusMapItemInfo>("StatusMapItems", "IdStatusMap = @p0", id);
		}

		/// <summary>
		/// The items of a map and of each map above it.
		/// </summary>
		public StatusMapItemInfo[] GetStatusMapItemRecursive(int id)
		{
			var result = new List<StatusMapItemInfo>();
			var seen = new HashSet<int>();
			for (StatusMapInfo map = GetStatusMapsByID(id); map != null && seen.Add(map.ID); map = GetStatusMapsByID(map.IdMapParent))
				result.AddRange(GetStatusMapItemByStatusMapID(map.ID));
			return result.ToArray();
		}

		/// <summary>
		/// Stores a new map, and its items if it carries any; returns its id.
		/// </summary>
		public int InsertStatusMap(StatusMapInfo info)
		{
			info.ID = 0;
			int id = SaveMap(info);
			if (info.Items != null && info.Items.Length > 0)
				InsertStatusMapItems(info.Items, id);
			return id;
		}

		public void UpdateStatusMap(StatusMapInfo info)
		{
			StatusMapInfo old = GetStatusMapsByID(info.ID);
			if (old == null)
				throw new ArgumentException("No status map " + info.ID);
			if (info.IdImage <= 0)
				info.IdImage = old.IdImage;
			SaveMap(info);
		}

		/// <summary>
		/// Deletes a map with its items and background image, and the maps under it likewise.
		/// </summary>
		public void DeleteStatusMap(StatusMapInfo info)
		{
			foreach (StatusMapInfo map in GetStatusMapsReqursiveByMapParentID(info.ID).Reverse())
			{
				DeleteStatusMapItemsByStatusMapID(map.ID);
				if (map.IdImage > 0)
					Execute("DELETE FROM StatusMapImages WHERE ID = @p0", map.IdImage);
				Delete("StatusMaps", "ID = @p0", map.ID);
			}
		}

		public int InsertStatusMapItem(StatusMapItemInfo info)
		{
			if (GetStatusMapsByID(info.IdStatusMap) == null)
				throw new ArgumentException("No status map " + info.IdStatusMap);
			info.ID = 0;
			return Save("StatusMapItems", info, "IdStatusMap", info.IdStatusMap);
		}

		/// <summary>
		/// Stores items on map mapID and returns them with their ids.
		/// </summary>
		public StatusMapItemInfo[] InsertStatusMapItems(StatusMapItemInfo[] infos, int mapID)
		{
			foreach (StatusMapItemInfo info in infos)
			{
				info.IdStatusMap = mapID;
				InsertStatusMapItem(info);
			}
			return infos;
		}

		public void UpdateStatusMapItem(StatusMapItemInfo info)
		{
			if (SelectById<StatusMapItemInfo>("StatusMapItems", info.ID) == null)
				throw new ArgumentException("No status map item " + info.ID);
			Save("StatusMapItems", info, "IdStatusMap", info.IdStatusMap);
		}

		public void DeleteStatusMapItem(int id)
		{
			Delete("StatusMapItems", "ID = @p0", id);
		}

		public void DeleteStatusMapItemsByStatusMapID(int id)
		{
			Delete("StatusMapItems", "IdStatusMap = @p0", id);
		}
	}
}
