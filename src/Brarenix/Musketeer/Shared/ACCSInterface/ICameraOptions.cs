/*
 * Declares the WCF operations for per-camera option records. Records are keyed by option id or by
 * camera id with an eCameraType, and one lookup also takes a PC name. They can be listed, fetched,
 * inserted, updated and deleted singly or per camera.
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
	public interface ICameraOptions
	{
		[OperationContract]
		CameraOptionsInfo[] GetCameraOptions();

		[OperationContract]
		CameraOptionsInfo GetCameraOptionsById(int id);

		/// <summary>
		/// The parameter shares its name with its type eCameraType, which C# allows; the
		/// one-argument overload below omits it.
		/// </summary>
		[OperationContract]
		CameraOptionsInfo[] GetCameraOptionsByCamera(int camid, eCameraType eCameraType);

		[OperationContract]
		CameraOptionsInfo GetCameraOptionsByCameraAndPC(int camid, string pcname, eCameraType eCameraType);

		/// <summary>
		/// Removes by camera and type, while DeleteCameraOptions removes a single record by its id.
		/// </summary>
		[OperationContract]
		void DeleteCameraOptionsByCamera(int camid, eCameraType eCameraType);

		[OperationContract]
		void DeleteCameraOptions(int camopid);

		[OperationContract]
		void UpdateCameraOptions(CameraOptionsInfo info);

		[OperationContract]
		int InsertCameraOptions(CameraOptionsInfo info);

		/// <summary>
		/// Exposed as GetCameraOptionsByCamera2 because WCF rejects two operations with one name;
		/// C# callers still see an ordinary overload.
		/// </summary>
		[OperationContract(Name = "GetCameraOptionsByCamera2")]
		CameraOptionsInfo[] GetCameraOptionsByCamera(int camid);
	}
}
