/*
 * Exposes server settings, licence quotas, firmware file lists, reader-access lookups and a few
 * command hooks through the server's database facade. Most methods first call EnsureReadyAndTrack,
 * then do their work inside a try block that logs any exception through RILCommonDebug.ErrorLog
 * and returns a neutral value such as null, zero, false or an empty structure instead of
 * rethrowing. Settings are read from and written to SettingsStore, and a save can notify
 * subscribers of IniSettingsChanged and refresh the shared bufferEventNumbers flag. The
 * reset-counter and debug-command calls do no work of their own; they only raise events for
 * whatever subscribers are attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using ConfigCache;
using Resources;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
	public sealed partial class ServerDatabase : IServerDB, IAccessGrp, IGeneralCComm, IACComm, ICards, IDepartment, IDoors, IHasAlarm, IEmployees, IEvent, IHoliday, IMessage, INetworks, IPanels, IReaders, ITimeZone, IOperator, IAccReaderTZ, IProtocol, IAreaReader, IAccessArea, IStatusMap, ISiteCode, IInput, IOutput, IInputGroup, IOutputGroup, IInputPanel, IOutputPanel, ILinksPanel, ILinkAlarmPC, IAntipReader, IGlobalAp, ISlot, IDownload, IEmployeeUserField, IBackup, IRun, IColor, IUserField, IUserFieldList, ICompanyDetails, IPanelFilter, IAlarm, IViTraxServer, ICameraViTrax, ICameraOptions, ICameraSnapshots, IReaderAccess, IDoorWarning, INetworksDaylight, IEventFilter, IHlxPanel, IHlxAutomationSettings, IHlxMessage, IHlxZone, IHlxEnrollment, IHlxDelays, IHlxAutoArming, IHlxSirens, IHlxGeneralSecurity, IHlxExtendedOption, IHlxCommunication, IHlxGprs, IHlxPrivateReporting, IHlxCentralStation, IHlxMiscellaneous, IHlxProtocol, IHlxSecurity, IHlxEvent, IHLXACLink, IHLXACLinkVideoPopup, IHLXDoorRemoteActivation, IHLXReaderRemoteActivation, IUserGroupCarParking, IExtraAction, ITASchedule, ITAPayment, ITABreak, ITATimegroup, ITAReaders, ITAReport, ITAPreview, ITAEvents, ITADetails, IReaderRuleData, IReaderFormat, IReaderFormatRules, IUserCardAndCardGroup, ICardAutomations, ICardClubDesign, IUserStatus, IHikVisionServer, IHikVisionCamera, IInterlink, ICardDesignField, ITimeKeeper, Brarenix.Musketeer.Shared.ACCSInterface.ISite, ILprServer, IVehicle, IVehicleManufactor, IVehicleType, IVehicleAccessGroup, IVehicleAccessGrpCameraTZ, ILPROutput
	{
		// Fills up to eight entity lists chosen by the bits of key, where bit n fills slot n. For
		// example, key 0x09 sets bits 0 and 3, so only result[0] (access groups) and result[3]
		// (departments, filtered by vis) are filled and the other six slots stay null.
		public BaseEntityInfo[][] GetArrays(int key, bool vis)
		{
			// This call sits outside the try block, so any exception it throws reaches the caller
			// instead of being logged here.
			EnsureReadyAndTrack(CryptoHelper.LookupString(43826));
			BaseEntityInfo[][] result;
			try
			{
				result = new BaseEntityInfo[8][];
				if ((key & 1) != 0)
				{
					result[0] = GetAccessGrp().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 2) != 0)
				{
					result[1] = GetAccessArea().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 4) != 0)
				{
					result[2] = GetOutputGroup().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 8) != 0)
				{
					result[3] = GetDepartment(vis).Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 0x10) != 0)
				{
					result[4] = GetTimezones().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 0x20) != 0)
				{
					result[5] = GetUserGroupCarParking().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 0x40) != 0)
				{
					result[6] = GetUserCardAndCardGroups().Cast<BaseEntityInfo>().ToArray();
				}
				if ((key & 0x80) != 0)
				{
					result[7] = GetReaders().Cast<BaseEntityInfo>().ToArray();
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43826), CryptoHelper.LookupString(16914), 10457);
				// Any partial results are discarded, and the caller gets eight null slots as if
				// key were zero.
				result = new BaseEntityInfo[8][];
			}
			return result;
		}

		public Dictionary<string, string> GetIniSettings()
		{
			try
			{
				// There is no readiness check here, and a failure gives the caller null rather
				// than an empty dictionary.
				return SettingsStore.CopyValues();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43848), CryptoHelper.LookupString(16914), 10470);
				return null;
			}
		}

		public event EventHandler IniSettingsChanged
		{
			add
			{
				iniSettingsChangedHandler += value;
			}
			remove
			{
				iniSettingsChangedHandler -= value;
			}
		}

		// The return value reflects only whether SaveFile succeeded. If SetValues throws, the
		// method returns false and skips the event and the flag refresh.
		public bool SetIniSettings(Dictionary<string, string> dct, bool optionsonly)
		{
			bool result = false;
			try
			{
				SettingsStore.SetValues(dct);
				result = SettingsStore.SaveFile();
				// Copying the handler to a local first means a subscriber that unsubscribes
				// between the null check and the call cannot cause a null invocation.
				EventHandler iniSettingsChanged = iniSettingsChangedHandler;
				// Subscribers are notified only when optionsonly is true, even though the values
				// were already stored and saved either way.
				if (optionsonly && iniSettingsChanged != null)
				{
					iniSettingsChanged(this, new EventArgs());
				}
				// The flag is read again after every save, so a changed setting takes effect at
				// once. When it turns off, the buffered event numbers are cleared.
				bufferEventNumbers = IsConfigFlagEnabled();
				if (!bufferEventNumbers)
				{
					ResetEventNumbers();
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43880), CryptoHelper.LookupString(16914), 10497);
			}
			return result;
		}

		// Returns the licence's remaining reader allowance for the given controller type. A
		// failure reports zero, which callers would see as no room to add readers.
		public int CanAddReaders(eACType ACType, bool bBoardOnly)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(43912));
			try
			{
				return Intellilock.ReadersCanBeAdded(ACType, bBoardOnly);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43912), CryptoHelper.LookupString(16914), 10510);
				return 0;
			}
		}

		public int CanAddHikVisionCameras()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(43942));
			try
			{
				return Intellilock.HikVisionCamerasCanBeAdded(Instance.GetHikVisionCamerasCount());
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43942), CryptoHelper.LookupString(16914), 10524);
				return 0;
			}
		}

		public int CanAddHikVisionServers()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(43990));
			try
			{
				// Server capacity depends on both the current server count and the current camera
				// count, so both counts are passed in.
				return Intellilock.HikVisionServersCanBeAdded(Instance.GetHikVisionServersCount(), Instance.GetHikVisionCamerasCount());
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(43990), CryptoHelper.LookupString(16914), 10539);
				return 0;
			}
		}

		public int CanAddDahuaCameras()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44038));
			try
			{
				return Intellilock.DahuaCamerasCanBeAdded(Instance.DahuaCamera.GetEntityCount<DahuaCameraInfo>());
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44038), CryptoHelper.LookupString(16914), 10553);
				return 0;
			}
		}

		public int CanAddDahuaServers()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44078));
			try
			{
				// This mirrors the HikVision check, using the generic entity counts for Dahua
				// servers and cameras.
				return Intellilock.DahuaServersCanBeAdded(Instance.DahuaServer.GetEntityCount<DahuaServerInfo>(), Instance.DahuaCamera.GetEntityCount<DahuaCameraInfo>());
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44078), CryptoHelper.LookupString(16914), 10567);
				return 0;
			}
		}

		public IntellilockInfo GetLicenseInfo()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44118));
			try
			{
				return Intellilock.Get_License_Detailed();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44118), CryptoHelper.LookupString(16914), 10581);
				// When the licence cannot be read, this fallback reports every feature as disabled
				// and every limit as zero.
				return new IntellilockInfo
				{
					bAxTime = false,
					bInterlink = false,
					bDahua = false,
					bHikvision = false,
					ReaderLimit = 0,
					iDahuaChannels = 0,
					iDahuaDVRs = 0,
					iHikvisionDVRs = 0,
					iHikvisionChannels = 0,
					tIndex = CryptoHelper.LookupString(44150),
					tOrderNumber = CryptoHelper.LookupString(44160),
					bAttendanceDAT = false
				};
			}
		}

		public DateTime GetServerTime()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44172));
			// Returns the server's local clock time, not UTC, so clients in other time zones get
			// the server's wall time.
			return DateTime.Now;
		}

		public void DoResetCounter(BaseEntityInfo info)
		{
			try
			{
				EnsureReadyAndTrack(CryptoHelper.LookupString(44202));
				// A null info throws at info.ID inside the try block, so it is logged rather than
				// passed to subscribers.
				resetCounterHandler?.Invoke(this, new EntityEventArgs(info, info.ID));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44202), CryptoHelper.LookupString(16914), 10625);
			}
		}

		public event EventHandler<EntityEventArgs> ResetCounter
		{
			add
			{
				resetCounterHandler += value;
			}
			remove
			{
				resetCounterHandler -= value;
			}
		}

		public void DoDebugCommand(eDebugCommand cmd, object param)
		{
			try
			{
				EnsureReadyAndTrack(CryptoHelper.LookupString(44234));
				// Nothing happens beyond raising the event, so the effect of a command depends
				// entirely on the attached subscribers.
				m_debugCommandEvent?.Invoke(this, new DebugCommandEventArgs(cmd, param));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44234), CryptoHelper.LookupString(16914), 10639);
			}
		}

		public event EventHandler<DebugCommandEventArgs> DebugCommand
		{
			add
			{
				m_debugCommandEvent += value;
			}
			remove
			{
				m_debugCommandEvent -= value;
			}
		}

		// Gives true only when the port can be bound locally on every interface and NetworksDB
		// also reports it unique for network id.
		public bool IsPortFree(int id, int port)
		{
			try
			{
				// Binding fails if the port is already in use or lies outside 0 to 65535. The
				// catch turns that failure into false, and the client is disposed right after the
				// check.
				using (TcpClient tcpClient = new TcpClient(new IPEndPoint(IPAddress.Any, port)))
				{
					return BaseDB<NetworksDB>.Instance.IsPortUnique(id, port);
				}
			}
			catch
			{
				return false;
			}
		}

		public string[] GetFirmwareFiles(string fwFile)
		{
			try
			{
				// The firmware folder is located relative to the directory of the running
				// assembly, not the current working directory.
				string location = Assembly.GetExecutingAssembly().Location;
				location = Path.GetDirectoryName(location) + CryptoHelper.LookupString(44266);
				if (Directory.Exists(location))
				{
					// Subfolders are searched too, and only bare file names are returned, so files
					// with the same name in two folders appear twice. The suffix match is
					// case-sensitive.
					IEnumerable<string> source = from x in Directory.EnumerateFiles(location, CryptoHelper.LookupString(44290), SearchOption.AllDirectories)
						where x.EndsWith(CryptoHelper.LookupString(94022)) || x.EndsWith(CryptoHelper.LookupString(94032))
						select Path.GetFileName(x);
					return source.ToArray();
				}
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44300), CryptoHelper.LookupString(16914), 10672);
			}
			// Null is returned both when the folder does not exist and when enumeration fails.
			return null;
		}

		public ReaderAccessInfo[] GetReaderAccess()
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44336));
			try
			{
				return BaseDB<ReaderAccessDB>.Instance.GetReaderAccess();
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44336), CryptoHelper.LookupString(16914), 10689);
				// After logging, the method calls itself again only when the two caller frames
				// reported by GetCallerFunction differ. Otherwise it falls through and returns
				// null.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetReaderAccess();
				}
			}
			return null;
		}

		public ReaderAccessInfo GetReaderAccessById(int id)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44370));
			try
			{
				return BaseDB<ReaderAccessDB>.Instance.GetReaderAccessById(id);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44370), CryptoHelper.LookupString(16914), 10703);
				// This uses the same caller-frame comparison as GetReaderAccess to decide whether
				// to call itself once more with the same id.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetReaderAccessById(id);
				}
			}
			return null;
		}

		public ReaderAccessInfo[] GetReaderAccessByReader(int rdr)
		{
			EnsureReadyAndTrack(CryptoHelper.LookupString(44412));
			try
			{
				return BaseDB<ReaderAccessDB>.Instance.GetReaderAccessByReader(rdr);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(44412), CryptoHelper.LookupString(16914), 10717);
				// This uses the same caller-frame check to decide whether to retry the lookup for
				// reader rdr, and null is returned if it does not retry.
				if (RILCommonDebug.GetCallerFunction(1) != RILCommonDebug.GetCallerFunction(2))
				{
					return GetReaderAccessByReader(rdr);
				}
			}
			return null;
		}
	}
}
