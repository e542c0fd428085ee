/*
 * Declares the WCF service contract for two related kinds of records: ViTrax servers and their
 * cameras. Cameras can be listed by reader, panel or server id, and deleted one at a time, by
 * panel or by server. Every member is an OperationContract, so its arguments and results cross the
 * channel serialized.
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
	public interface IViTraxServer
	{
		/// <summary>
		/// Answers only yes or no; use the Get methods to obtain the records themselves.
		/// </summary>
		[OperationContract]
		bool HasCamerasVitrax();

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByReaderId(int IdReader);

		[OperationContract]
		CameraViTraxInfo[] GetCamerasLPR();

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByPanelId(int PanelId);

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int IdServer);

		/// <summary>
		/// Returns a CameraViTraxInfo rather than void. Because the argument is serialized, this
		/// returned object is how the service's result reaches the caller, and the same holds for
		/// InsertTraxServer.
		/// </summary>
		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo InsertCameraViTrax(Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo CameraViTrax);

		[OperationContract]
		void UpdateCameraViTrax(Brarenix.Musketeer.Shared.ACEntities.CameraViTraxInfo CameraViTrax);

		[OperationContract]
		void DeleteCameraViTrax(int IdCamera);

		[OperationContract]
		void DeleteCameraViTraxByPanel(int PanelNum);

		[OperationContract]
		void DeleteCameraViTraxByVitraxServer(int ServerVitraxId);

		[OperationContract]
		ViTraxServerInfo[] GetTraxServers();

		[OperationContract]
		ViTraxServerInfo GetTraxServerByID(int id);

		[OperationContract]
		ViTraxServerInfo InsertTraxServer(ViTraxServerInfo info);

		[OperationContract]
		void UpdateTraxServer(ViTraxServerInfo info);

		[OperationContract]
		void DeleteTraxServer(int id);
	}
}
