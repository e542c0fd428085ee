using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Members of the facade that the engine's pieces call (those not in ServerDatabase.Engine.cs):
	/// licence-plate credentials and camera time zones, biometric terminals, and links.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		public LPCredentialDB LPCredentialDBService
		{
			get { return LPCredentialDB.Instance; }
		}

		public BioDBService BioServiceDB
		{
			get { return BioDBService.Instance; }
		}

		/// <summary>
		/// The cameras and time zones of a vehicle access group.
		/// </summary>
		public VehicleAccessGrpCameraTZInfo[] GetCameraTZByAcc(int idAccessGroup)
		{
			try
			{
				return VehicleAccessGroupDB.Instance.GetCameraTZByAcc(idAccessGroup);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetCameraTZByAcc");
				return new VehicleAccessGrpCameraTZInfo[0];
			}
		}

		/// <summary>
		/// The kind of the fingerprint of a fingerprint credential, empty for none.
		/// </summary>
		public string GetFingerprintTypeByCardID(int idCard)
		{
			try
			{
				return BioDBService.Instance.GetFingerprintTypeByCardID(idCard);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, "GetFingerprintTypeByCardID");
				return string.Empty;
			}
		}

		/// <summary>
		/// Stores a changed link (e.g. its manual-closed mark); the engine's panel takes it
		/// (LinkChanged, Update).
		/// </summary>
		public void UpdateLinksPanel(LinksPanelInfo info)
		{
			LinksPanelDB.Instance.UpdateLinksPanel(info);
			Raise(m_linkNeedsHandeling, new LinkChangedEventArgs(info, EntityAction.Update));
		}
	}
}
