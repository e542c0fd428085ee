/*
 * Declares the WCF operations for camera records and camera events. Clients list cameras, filter
 * them by operator or network, look them up by id, and count or test for free cameras. One command
 * operation takes an enum and a duration.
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
	public interface ICameraViTrax
	{
		/// <summary>
		/// When a C# caller omits limit, the compiler inserts 5000 at the call site.
		/// </summary>
		[OperationContract]
		EventPanelInfo[] GetEventsCameras(DateTime from, DateTime to, int limit = 5000);

		/// <summary>
		/// Returns an int rather than a bool, so the answer is a number rather than yes or no.
		/// </summary>
		[OperationContract]
		int CanAddDahuaCameras();

		/// <summary>
		/// The TimeSpan dur is sent with the command; eDahuaCommand picks which command.
		/// </summary>
		[OperationContract]
		void SendDahuaCommand(DahuaCameraInfo info, eDahuaCommand cmd, TimeSpan dur);

		[OperationContract]
		CameraViTraxInfo[] GetCameraViTraxs();

		[OperationContract]
		bool IfFreeCamerasExist();

		[OperationContract]
		int GetCamerasLPRCount();

		[OperationContract]
		CameraViTraxInfo[] GetCameraViTraxsByOperator(int operID);

		/// <summary>
		/// Same operator id and result type as GetCameraViTraxsByOperator; only the name separates
		/// them.
		/// </summary>
		[OperationContract]
		CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int operID);

		[OperationContract]
		CameraViTraxInfo GetCameraViTraxById(int IdCamera);

		[OperationContract]
		CameraViTraxInfo[] GetCameraViTraxByNetworkId(int IdNetwork);

		/// <summary>
		/// The bool bChanel picks between records on one network, and a single CameraViTraxInfo
		/// comes back.
		/// </summary>
		[OperationContract]
		CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int IdNetwork, bool bChanel);
	}
}
