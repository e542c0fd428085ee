/*
 * WCF service contract for status maps, their items and their images. Maps are fetched by id,
 * optionally with an operid, and listed by a parent map id one level at a time or recursively.
 * Images travel as raw byte arrays in both directions, and statuses come back as a dictionary
 * keyed by int.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface IStatusMap
	{
		/// <summary>
		/// The image comes back as one byte array in a single message, so its size is bounded by
		/// the binding's maximum received message size.
		/// </summary>
		[OperationContract]
		byte[] GetImage(int id);

		[OperationContract]
		StatusMapInfo GetStatusMap(int id);

		/// <summary>
		/// The global:: prefix makes the name resolve from the root namespace, so nothing nearer in
		/// scope named Brarenix can capture it; the type is the same one the using directives
		/// import.
		/// </summary>
		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int id);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] GetStatusMapItemRecursive(int id);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMaps();

		[OperationContract]
		byte[] GetStatusMapBackroundImage(int id);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapsByID(int id);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapByOperId(int id, int operid);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo GetStatusMapRenewed(int id, int operid);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsByMapParentID(int id);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsByMapParentIDByOperId(int id, int operid);

		/// <summary>
		/// The bool getdetails travels with the parent id; the other ByMapParentID calls have no
		/// such switch.
		/// </summary>
		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsAndDetailsByMapParentID(int id, bool getdetails);

		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int id);

		/// <summary>
		/// Returns Dictionary&lt;int, eInOutStatus&gt;, which is serialized as a collection of
		/// key/value pairs.
		/// </summary>
		[OperationContract]
		Dictionary<int, eInOutStatus> GetStatusMapStatuses(int id);

		[OperationContract]
		void DeleteStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info);

		[OperationContract]
		void DeleteStatusMapItem(int id);

		[OperationContract]
		void DeleteStatusMapItemsByStatusMapID(int id);

		[OperationContract]
		int InsertStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info);

		[OperationContract]
		int InsertStatusMapItem(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo info);

		/// <summary>
		/// Takes the items and the map id in one call and returns an item array, unlike
		/// InsertStatusMapItem, which returns a single int.
		/// </summary>
		[OperationContract]
		global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] InsertStatusMapItems(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo[] infos, int mapID);

		/// <summary>
		/// Uploads the whole image as one byte array and returns an int, bounded by the same
		/// message size limit as GetImage.
		/// </summary>
		[OperationContract]
		int SetImage(int id, byte[] buff);

		[OperationContract]
		void UpdateStatusMap(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapInfo info);

		[OperationContract]
		void UpdateStatusMapItem(global::Brarenix.Musketeer.Shared.ACEntities.StatusMapItemInfo info);
	}
}
