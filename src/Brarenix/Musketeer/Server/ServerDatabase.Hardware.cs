using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using Metrics;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The hardware members of the facade that the other pieces and the networks call and no piece
	/// holds: the backing delegates of the door and panel-test events, the metrics step of
	/// DeletePanel, the reads and the plain panel update the networks use, the panel test and
	/// extension search a client asks for, and the links a client writes.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		#region Backing delegates

		/// <summary>
		/// Backing delegate of DoorsUpdated.
		/// </summary>
		private EventHandler<EntityEventArgs> doorsUpdatedHandler;

		/// <summary>
		/// Backing delegate of PanelTest.
		/// </summary>
		private EventHandler<EntityEventArgs> panelTestHandler;

		#endregion

		#region Panels

		/// <summary>
		/// Records in the server's metrics that a panel is deleted. The metrics stand-in keeps the
		/// timers of a deleted panel in its report until the server restarts.
		/// </summary>
		private void Delete_Mx_PanelMetrics()
		{
			ServerMetrics.Meter("Panels", Unit.Items).Mark("Deleted");
		}

		/// <summary>
		/// Stores the settings a panel reported (firmware, state, enabled) as they are: clients are
		/// told, and nothing is queued for the panel.
		/// </summary>
		/// <param name="info">The panel</param>
		public void UpdatePanel(BasePanelInfo info)
		{
			UpdatePanel(info, false, true);
		}

		/// <summary>
		/// Asks a panel to test its connection: the engine asks it for its firmware (PanelTest).
		/// </summary>
		/// <param name="info">The panel, as the client has it</param>
		public void TestPanel(BasePanelInfo info)
		{
			EnsureReadyAndTrack(nameof(TestPanel));
			PanelsDB.Instance.TestPanel(info);
		}

		/// <summary>
		/// Asks an AC-825 panel to search its extensions (_evSearchExtnsionManual).
		/// </summary>
		/// <param name="info">The panel, as the client has it</param>
		public void SearchExtensionManual(BasePanelInfo info)
		{
			EnsureReadyAndTrack(nameof(SearchExtensionManual));
			PanelsDB.Instance.SearchExtensionManual(info);
		}

		#endregion

		#region Inputs and links

		/// <summary>
		/// Returns the inputs of a panel
		/// </summary>
		/// <param name="pnlid">Panel ID</param>
		/// <returns>The inputs, or null when the read failed twice</returns>
		public InOutInfo[] GetInputsByPanel(int pnlid)
		{
			EnsureReadyAndTrack(nameof(GetInputsByPanel));
			try
			{
				return InputDB.Instance.GetInputsByPanel(pnlid);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetInputsByPanel), nameof(ServerDatabase), 0);
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetInputsByPanel(pnlid) : null;
			}
		}

		/// <summary>
		/// Returns the links of all panels
		/// </summary>
		/// <returns>The links, or null when the read failed twice</returns>
		public LinksPanelInfo[] GetLinksPanel()
		{
			EnsureReadyAndTrack(nameof(GetLinksPanel));
			try
			{
				return LinksPanelDB.Instance.GetLinksPanel();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetLinksPanel), nameof(ServerDatabase), 0);
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetLinksPanel() : null;
			}
		}

		/// <summary>
		/// Returns a link of a panel
		/// </summary>
		/// <param name="id">Link ID</param>
		/// <returns>The link, or null when there is none or the read failed twice</returns>
		public LinksPanelInfo GetLinksPanelById(int id)
		{
			EnsureReadyAndTrack(nameof(GetLinksPanelById));
			try
			{
				return LinksPanelDB.Instance.GetLinksPanelById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, nameof(GetLinksPanelById), nameof(ServerDatabase), 0);
				return RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2) ? GetLinksPanelById(id) : null;
			}
		}

		/// <summary>
		/// Stores a new link of a panel; the engine's panel takes it (LinkChanged, Insert)
		/// </summary>
		/// <param name="info">The link</param>
		/// <returns>The link's ID</returns>
		public int InsertLinksPanel(LinksPanelInfo info)
		{
			EnsureReadyAndTrack(nameof(InsertLinksPanel));
			LinksPanelDB.Instance.UpdateLinksPanel(info);
			Raise(m_linkNeedsHandeling, new LinkChangedEventArgs(info, EntityAction.Insert));
			return info.ID;
		}

		/// <summary>
		/// Deletes a link of a panel; the engine's panel drops it (LinkChanged, Delete)
		/// </summary>
		/// <param name="id">Link ID</param>
		public void DeleteLinksPanel(int id)
		{
			EnsureReadyAndTrack(nameof(DeleteLinksPanel));
			LinksPanelInfo stored = LinksPanelDB.Instance.GetLinksPanelById(id);
			if (stored == null)
				return;
			LinksPanelDB.Instance.DeleteLinksPanel(id);
			Raise(m_linkNeedsHandeling, new LinkChangedEventArgs(stored, EntityAction.Delete));
		}

		#endregion
	}
}
