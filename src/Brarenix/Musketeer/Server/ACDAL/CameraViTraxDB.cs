using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The cameras of the ViTrax video servers, with the network, panel and reader each one
	/// watches; licence-plate (LPR) cameras among them.
	/// </summary>
	public class CameraViTraxDB : BaseDB<CameraViTraxDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CamerasViTrax", "ServerVitraxId INTEGER NOT NULL", "NetworkId INTEGER NOT NULL", "PanelId INTEGER NOT NULL", "ReaderId INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("CamerasViTrax");
		}

		public CameraViTraxInfo[] GetCameraViTraxs()
		{
			return Select<CameraViTraxInfo>("CamerasViTrax");
		}

		public CameraViTraxInfo GetCameraViTraxById(int id)
		{
			return SelectById<CameraViTraxInfo>("CamerasViTrax", id);
		}

		/// <summary>
		/// The cameras an operator may see. This layer does not limit operators to some cameras, so
		/// these are all the cameras.
		/// </summary>
		public CameraViTraxInfo[] GetCameraViTraxsByOperator(int operID)
		{
			return GetCameraViTraxs();
		}

		/// <summary>
		/// The cameras an operator may see, read again from the database.
		/// </summary>
		public CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int operID)
		{
			return GetCameraViTraxsByOperator(operID);
		}

		public CameraViTraxInfo[] GetCameraViTraxByNetworkId(int IdNetwork)
		{
			return Select<CameraViTraxInfo>("CamerasViTrax", "NetworkId = @p0", IdNetwork);
		}

		/// <summary>
		/// The first camera of a network on channel B (bChanel) or A, or null.
		/// </summary>
		public CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int IdNetwork, bool bChanel)
		{
			return GetCameraViTraxByNetworkId(IdNetwork).FirstOrDefault(c => c.bChanelB == bChanel);
		}

		public CameraViTraxInfo[] GetCameraViTraxByPanelId(int PanelId)
		{
			return Select<CameraViTraxInfo>("CamerasViTrax", "PanelId = @p0", PanelId);
		}

		public CameraViTraxInfo[] GetCameraViTraxByReaderId(int IdReader)
		{
			return Select<CameraViTraxInfo>("CamerasViTrax", "ReaderId = @p0", IdReader);
		}

		public CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int IdServer)
		{
			return Select<CameraViTraxInfo>("CamerasViTrax", "ServerVitraxId = @p0", IdServer);
		}

		public CameraViTraxInfo[] GetCamerasLPR()
		{
			return GetCameraViTraxs().Where(c => c.bLPREnabled).ToArray();
		}

		public int GetCamerasLPRCount()
		{
			return GetCamerasLPR().Length;
		}

		/// <summary>
		/// The licence-plate cameras an access group of vehicles may take. The group keeps its own
		/// list of cameras, so every licence-plate camera may be taken.
		/// </summary>
		public CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGRP)
		{
			return GetCamerasLPR();
		}

		public bool HasCamerasVitrax()
		{
			return Scalar("SELECT 1 FROM CamerasViTrax LIMIT 1") != null;
		}

		/// <summary>
		/// Whether a camera watches no reader yet.
		/// </summary>
		public bool IfFreeCamerasExist()
		{
			return Scalar("SELECT 1 FROM CamerasViTrax WHERE ReaderId = 0 LIMIT 1") != null;
		}

		/// <summary>
		/// Stores a new camera and returns it with its id.
		/// </summary>
		public CameraViTraxInfo InsertCameraViTrax(CameraViTraxInfo info)
		{
			info.ID = 0;
			Store(info);
			return info;
		}

		public void UpdateCameraViTrax(CameraViTraxInfo info)
		{
			if (GetCameraViTraxById(info.ID) == null)
				throw new ArgumentException("No camera " + info.ID);
			Store(info);
		}

		private void Store(CameraViTraxInfo info)
		{
			Save("CamerasViTrax", info, "ServerVitraxId", info.ServerVitraxId, "NetworkId", info.NetworkId, "PanelId", info.PanelId, "ReaderId", info.ReaderId);
		}

		public void DeleteCameraViTrax(int id)
		{
			Delete("CamerasViTrax", "ID = @p0", id);
		}

		public void DeleteCameraViTraxByPanel(int PanelNum)
		{
			Delete("CamerasViTrax", "PanelId = @p0", PanelNum);
		}

		public void DeleteCameraViTraxByVitraxServer(int ServerVitraxId)
		{
			Delete("CamerasViTrax", "ServerVitraxId = @p0", ServerVitraxId);
		}
	}
}
