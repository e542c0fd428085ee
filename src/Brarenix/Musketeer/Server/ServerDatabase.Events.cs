using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The facade members of events and messages, and of the administration records, that the
	/// other pieces call and no piece holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The names that the cards, colours, company details and departments members track their
		/// calls and log their errors under (written Resources.X there): each member's own name, and
		/// the module name for the log.
		/// </summary>
		internal static class TrackNames
		{
			internal const string DDB = "Brarenix.Server.DB.cs";
			internal const string DId = "GetCardsFreeAndByUser";
			internal const string CCards = "GetCardsByUsers";
			internal const string CAC = "GetCardsByDownloadId";
			internal const string CCard = "GetFacilityByCardType";
			internal const string CAll = "GetFreeCards";
			internal const string CAUSed = "GetUsedCards";
			internal const string Dcard = "DeleteCard";
			internal const string DACards = "DeleteCards";
			internal const string IcrdData = "InsertCard";
			internal const string Iacard = "MassInsertCardsWithAccGrp";
			internal const string Iacards = "MassInsertCards";
			internal const string Ucard = "UpdateCard";
			internal const string Uacards = "MassUpdateCards";
			internal const string Macards = "MarkCardsAsShown";
			internal const string Ucolor = "UpdateColor";
			internal const string CClr = "GetColor";
			internal const string CCD = "GetCompanyDetails";
			internal const string UCD = "UpdateCompanyDetails";
			internal const string CDep = "GetDepartment";
			internal const string CDepId = "GetDepartmentById";
			internal const string CCdep = "GetDepartmentsWithCards";
			internal const string Ddep = "DeleteDepartment";
		}

		/// <summary>
		/// Checks, before an event is read or deleted, that no database job (backup, restore,
		/// clear, import) holds the database: events are not read from a database being replaced.
		/// </summary>
		private void UpdateState()
		{
			if (DbBlocked)
				throw new DBNotReadyException();
		}

		/// <summary>
		/// What InsertEvent hands to the pool thread that tells the listeners of EventInserted
		/// about the stored event.
		/// </summary>
		private sealed class InsertEventState
		{
			public ServerDatabase owner;

			public EventPanelInfo info;

			/// <summary>
			/// Raises EventInserted with the stored event and its id. A listener's error is logged.
			/// </summary>
			public void NotifyInserted()
			{
				try
				{
					EventHandler<EntityEventArgs> handler = owner.EventInserted;
					handler?.Invoke(owner, new EntityEventArgs(info, info.ID));
				}
				catch (Exception e)
				{
					RILCommonDebug.ErrorLog(e, true, "NotifyInserted", "Brarenix.Server.DB.cs");
				}
			}
		}
	}
}
