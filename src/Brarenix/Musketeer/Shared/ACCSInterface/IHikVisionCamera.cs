/*
 * Declares the WCF operations a client uses to list, count, look up, store and remove
 * HikVisionCameraInfo records, and to send an eHikVisionCommand with a TimeSpan to a camera.
 * Cameras can be fetched one at a time by id, all at once, or by the id of their HikVision server.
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
	public interface IHikVisionCamera
	{
		[OperationContract]
		string GetHikVisionCameraVideoFileName(int id);

		[OperationContract]
		HikVisionCameraInfo[] GetHikVisionCameras();

		[OperationContract]
		int GetHikVisionCamerasCount();

		[OperationContract]
		HikVisionCameraInfo GetHikVisionCameraById(int id);

		[OperationContract]
		bool HasHikVisionCameras();

		[OperationContract]
		HikVisionCameraInfo[] GetHikVisionCameraByIdHikVisionServer(int IdHikVisionServer);

		[OperationContract]
		void DeleteHikVisionCamera(int camopid);

		[OperationContract]
		void UpdateHikVisionCamera(HikVisionCameraInfo info);

		[OperationContract]
		int InsertHikVisionCamera(HikVisionCameraInfo info);

		[OperationContract]
		int CanAddHikVisionCameras();

		/// <summary>
		/// Passes the whole HikVisionCameraInfo, not just its id, together with a duration. Because
		/// the operation is request-reply rather than one-way, the call returns only when the
		/// service replies.
		/// </summary>
		[OperationContract]
		void SendHikVisionCommand(HikVisionCameraInfo info, eHikVisionCommand cmd, TimeSpan dur);
	}
}
