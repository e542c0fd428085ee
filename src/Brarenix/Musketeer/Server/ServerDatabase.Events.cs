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
		/// Stand-in for the hidden resource names that the cards, colours, company details and
		/// departments members track their calls and log their errors under (written Resources.X
		/// there): each is a token, its own name, never the hidden text.
		/// </summary>
		internal static class TrackNames
		{
			internal const string DDB = "DDB";
			internal const string DId = "DId";
			internal const string CCards = "CCards";
			internal const string CAC = "CAC";
			internal const string CCard = "CCard";
			internal const string CAll = "CAll";
			internal const string CAUSed = "CAUSed";
			internal const string Dcard = "Dcard";
			internal const string DACards = "DACards";
			internal const string IcrdData = "IcrdData";
			internal const string Iacard = "Iacard";
			internal const string Iacards = "Iacards";
			internal const string Ucard = "Ucard";
			internal const string Uacards = "Uacards";
			internal const string Macards = "Macards";
			internal const string Ucolor = "Ucolor";
			internal const string CClr = "CClr";
			internal const string CCD = "CCD";
			internal const string UCD = "UCD";
			internal const string CDep = "CDep";
			internal const string CDepId = "CDepId";
			internal const string CCdep = "CCdep";
			internal const string Ddep = "Ddep";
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
					handler?.Invoke(owner, new EntityEventArgs(info, info.ID) { entArr = new BaseEntityInfo[] { info } });
				}
				catch (Exception e)
				{
					RILCommonDebug.ErrorLog(e, true, "NotifyInserted", "Brarenix.Server.DB.cs");
				}
			}
		}
	}
}
