using System;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The reads of the facade that the AC-215 network (Network) makes while it builds the
	/// messages of download rows and reads the panels' answers, and that no piece holds.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The event number the database keeps for a panel in place of the one the panel reports,
		/// or 0 for none. The data layer's import with preserved event numbers writes the kept
		/// number straight into the panel's row (iEventNum, BackupDB.DoImportNow), so no number
		/// waits here and the panel's own is used.
		/// </summary>
		public int GetIfPreserveEventNumberByPanel(int idPanel)
		{
			EnsureReadyAndTrack(nameof(GetIfPreserveEventNumberByPanel));
			return 0;
		}

		/// <summary>
		/// The global anti-passback settings a panel is sent, one per reader in reader order: soft
		/// or hard anti-passback and its time zone.
		/// </summary>
		public GlobalAntipReaderInfo[] GetReadersForCommand(int idPanel)
		{
			EnsureReadyAndTrack(nameof(GetReadersForCommand));
			try
			{
				return ReaderDB.Instance.GetReadersByPanel(idPanel).OrderBy(r => r.wReader)
					.Select(r => new GlobalAntipReaderInfo { ID = r.ID, bSoft = r.bAntipassSoft, IdTimeZone = r.IdTimezoneAntipass })
					.ToArray();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetReadersForCommand), nameof(ServerDatabase), 0);
				return new GlobalAntipReaderInfo[0];
			}
		}

		/// <summary>
		/// The links of a panel that start from one source (number and kind), as one links message
		/// sends them.
		/// </summary>
		public LinksPanelInfo[] GetLinksPanelCountBySource(int idPanel, byte wSource, byte eSourceType)
		{
			EnsureReadyAndTrack(nameof(GetLinksPanelCountBySource));
			try
			{
				return LinksPanelDB.Instance.GetLinksPanel()
					.Where(l => l.IdPanel == idPanel && l.wSource == wSource && (byte)l.eSourceType == eSourceType)
					.OrderBy(l => l.iPriority)
					.ToArray();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetLinksPanelCountBySource), nameof(ServerDatabase), 0);
				return new LinksPanelInfo[0];
			}
		}

		/// <summary>
		/// The counter a user is sent with to a panel: the user's counter (0 for a user that does
		/// not exist).
		/// </summary>
		public int GetUserCounterForDownload(int idPanel, int idUser)
		{
			EnsureReadyAndTrack(nameof(GetUserCounterForDownload));
			try
			{
				return EmployeesDB.Instance.GetUserByPanel(idUser, idPanel)?.iCounter ?? 0;
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetUserCounterForDownload), nameof(ServerDatabase), 0);
				return 0;
			}
		}
	}
}
