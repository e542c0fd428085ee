using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// Members of the facade that the AC-825 network (Ac825Network) calls, and the log level of
	/// its panel that clients read and set.
	/// </summary>
	public sealed partial class ServerDatabase
	{
		/// <summary>
		/// The download jobs that send many records at once (MassIds).
		/// </summary>
		private static readonly AC215Commands[] MassCommands =
		{
			AC215Commands.CMD_UPDATE_EMPLOYEE_MASS, AC215Commands.CMD_DELETE_USER_AND_ID_MASS,
			AC215Commands.CMD_UPDATE_PERSON_ID_MASS, AC215Commands.CMD_DELETE_ONLY_SLOT_ID_Mass
		};

		/// <summary>
		/// Stores a panel's own row and tells the clients (UpdatePanelOnly with its event).
		/// </summary>
		internal void UpdatePanelOnly(BasePanelInfo info)
		{
			UpdatePanelOnly(info, false);
		}

		/// <summary>
		/// Stores the processor an AC-825 panel reported, and nothing else of its row.
		/// </summary>
		internal void UpdatePanelAC825MCUOnly(int idPanel, MCU_Type_AC825 mcu)
		{
			EnsureReadyAndTrack();
			try
			{
				if (PanelsDB.Instance.GetPanelsById(idPanel) is Ac825PanelInfo stored && stored.MCU_Type != mcu)
				{
					stored.MCU_Type = mcu;
					PanelsDB.Instance.UpdatePanelOnly(stored, true);
				}
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		/// <summary>
		/// The links of a panel whose source is the code source (an input, or ACReader + a reader's number).
		/// </summary>
		public LinksPanelInfo[] GetLinksPanelBySource(int idPanel, byte source)
		{
			EnsureReadyAndTrack();
			try
			{
				return LinksPanelDB.Instance.GetLinksPanelBySource(idPanel, source);
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return new LinksPanelInfo[0];
		}

		/// <summary>
		/// The interlock group of this id; an empty group when there is none.
		/// </summary>
		public InterlockGroupInfo GetInterlockGroupByID(int id)
		{
			EnsureReadyAndTrack();
			try
			{
				return InterlockGroupDB.Instance.GetInterlockGroupByID(id) ?? new InterlockGroupInfo();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return new InterlockGroupInfo();
		}

		/// <summary>
		/// The interlock groups a download job of a network sends: the groups with a door on the network,
		/// by their number on it; only those the job's row names (its MassIds) when it names any.
		/// </summary>
		public InterlockGroupInfo[] GetInterlockGroupsForDownloadID(int idNetwork, int idDownload)
		{
			EnsureReadyAndTrack();
			try
			{
				HashSet<int> doors = new HashSet<int>(DoorsDB.Instance.GetDoorsByNetwork(idNetwork).Select(d => d.ID));
				IEnumerable<InterlockGroupInfo> groups = InterlockGroupDB.Instance.GetInterlockGroups()
					.Where(g => g.InterlockGroupDoors != null && g.InterlockGroupDoors.Any(d => doors.Contains(d.DoorID)));
				DownloadInfo row = DownloadDB.Instance.GetDownloadsByNetwork(idNetwork).FirstOrDefault(d => d.ID == idDownload);
				if (row != null && row.MassIds != null && row.MassIds.Length > 0)
					groups = groups.Where(g => row.MassIds.Contains(g.ID));
				return groups.OrderBy(g => g.NetworkGroupID).ThenBy(g => g.ID).ToArray();
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
			return new InterlockGroupInfo[0];
		}

		/// <summary>
		/// Deletes a network's download jobs for many records that name none (nothing left to send).
		/// </summary>
		public void DeleteMassDownloadEmptyByNetwork(int idNetwork)
		{
			EnsureReadyAndTrack();
			try
			{
				foreach (DownloadInfo row in DownloadDB.Instance.GetDownloadsByNetwork(idNetwork))
				{
					if (MassCommands.Contains(row.eCommand) && row.IdRecord <= 0 && (row.MassIds == null || row.MassIds.Length == 0))
						DownloadDB.Instance.DeleteDownload(row.ID);
				}
			}
			catch (Exception e)
			{
				RILCommonDebug.ErrorLog(e);
			}
		}

		/// <summary>
		/// The level of the embedded log of an AC-825 network's panel, read from it (LogSeverity).
		/// </summary>
		eEmbeddedLogSeverity Shared.ACCSInterface.IPanelLogSeverity.GetLogSeverity(int networkId)
		{
			return LogSeverity.Instance.GetLogSeverity(networkId);
		}

		/// <summary>
		/// Sets the level of the embedded log of an AC-825 network's panel (LogSeverity).
		/// </summary>
		bool Shared.ACCSInterface.IPanelLogSeverity.SetLogSeverity(int networkId, eEmbeddedLogSeverity severity)
		{
			return LogSeverity.Instance.SetLogSeverity(networkId, severity);
		}
	}
}
