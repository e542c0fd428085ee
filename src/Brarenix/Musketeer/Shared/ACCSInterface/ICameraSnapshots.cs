/*
 * Declares the WCF operations for camera snapshot records. Snapshots can be listed, filtered by
 * camera and type, optionally within a date window, or looked up by id, event id or event id plus
 * PC name. Inserts and deletes by id complete the set.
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
	public interface ICameraSnapshots
	{
		[OperationContract]
		CameraSnapshotsInfo[] GetCameraSnapshots();

		[OperationContract]
		CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int camid, eCameraType eCameraType);

		/// <summary>
		/// Both dfrom and dto are DateTime values sent as given; the contract sets no order between
		/// them.
		/// </summary>
		[OperationContract]
		CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int camid, DateTime dfrom, DateTime dto, eCameraType eCameraType);

		[OperationContract]
		CameraSnapshotsInfo GetCameraSnapshotsById(int id);

		/// <summary>
		/// Returns an array for an event id, while the next two lookups return a single record.
		/// </summary>
		[OperationContract]
		CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int evntid);

		[OperationContract]
		CameraSnapshotsInfo GetCameraSnapshotByAccessEventId(int IdEvent);

		/// <summary>
		/// Takes the same event id as GetCameraSnapshotsByEventId but returns only one
		/// CameraSnapshotsInfo.
		/// </summary>
		[OperationContract]
		CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int evntid);

		[OperationContract]
		CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int evntid, string pcname);

		/// <summary>
		/// Takes an int named camopid and removes by it.
		/// </summary>
		[OperationContract]
		void DeleteCameraSnapshots(int camopid);

		/// <summary>
		/// Returns void, unlike most inserts in these contracts, which return an int.
		/// </summary>
		[OperationContract]
		void InsertCameraSnapshots(CameraSnapshotsInfo info);
	}
}
