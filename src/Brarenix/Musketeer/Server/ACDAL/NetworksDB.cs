using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The networks of panels.
	/// </summary>
	public class NetworksDB : BaseDB<NetworksDB>
	{
		/// <summary>
		/// A search for panels on a network began.
		/// </summary>
		public event EventHandler<EntityEventArgs> StartedFindPanel;

		/// <summary>
		/// A search for panels on a network ended.
		/// </summary>
		public event EventHandler<EntityEventArgs> StoppedFindPanel;

		protected override string[] Schema
		{
			get { return new[] { EntityTable("Networks") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Networks");
		}

		/// <summary>
		/// The free id after the one GetFreeID gives, for a second network added with the first.
		/// </summary>
		public int GetFreeNetworkSecond()
		{
			var used = new HashSet<int>(GetFullNetworks().Select(n => n.ID));
			int free = 0;
			for (int id = 1; ; id++)
				if (!used.Contains(id) && ++free == 2)
					return id;
		}

		/// <summary>
		/// Every network, the hidden ones too.
		/// </summary>
		public BaseNetworkInfo[] GetFullNetworks()
		{
			return Select<BaseNetworkInfo>("Networks");
		}

		/// <summary>
		/// The networks that are not hidden.
		/// </summary>
		public BaseNetworkInfo[] GetNetworks()
		{
			return GetFullNetworks().Where(n => !n.bHidden).ToArray();
		}

		public BaseNetworkInfo GetNetworkById(int id)
		{
			return SelectById<BaseNetworkInfo>("Networks", id);
		}

		/// <summary>
		/// The description of a network, or null.
		/// </summary>
		public string GetDesc(int id)
		{
			BaseNetworkInfo info = GetNetworkById(id);
			return info == null ? null : info.tDesc;
		}

		/// <summary>
		/// The video network of a camera, or null.
		/// </summary>
		public NetworkInfo GetNetworkByCamera(int cam)
		{
			return GetFullNetworks().OfType<NetworkInfo>().FirstOrDefault(n => n.IdCamera == cam);
		}

		public BaseNetworkInfo[] GetNetworksEnabled()
		{
			return GetNetworks().Where(n => n.bEnabled).ToArray();
		}

		/// <summary>
		/// The networks reached in one way, of one protocol family or both.
		/// </summary>
		public BaseNetworkInfo[] GetNetworksByType(eNetworkType t, eAcNetType eAcType)
		{
			return GetNetworks().Where(n => n.wType == t && (eAcType == eAcNetType.All ||
				eAcType == eAcNetType.Ac825 && n is Ac825NetworkInfo || eAcType == eAcNetType.Ac215 && !(n is Ac825NetworkInfo))).ToArray();
		}

		public BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t)
		{
			return GetNetworksByType(t, eAcNetType.All).Where(n => n.bEnabled).ToArray();
		}

		/// <summary>
		/// Whether no other network is reached at the same place: the same serial line for networks
		/// on serial lines, the same address and port for the others.
		/// </summary>
		public bool IsNetworkAddressUnique(BaseNetworkInfo info)
		{
			return !GetFullNetworks().Any(n => n.ID != info.ID && n.IsSerial() == info.IsSerial() &&
				(info.IsSerial() ? n.iComPort == info.iComPort : n.IPAddress() == info.IPAddress() && n.iPort == info.iPort));
		}

		/// <summary>
		/// Whether no network but the one of this id uses the port (networks on serial lines use
		/// none).
		/// </summary>
		public bool IsPortUnique(int id, int port)
		{
			return !GetFullNetworks().Any(n => n.ID != id && !n.IsSerial() && n.iPort == port);
		}

		private void Changed(BaseNetworkInfo info, EntityAction action)
		{
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.Network, action));
		}

		/// <summary>
		/// Stores a new network (ID 0: the next free id) and returns it with its id.
		/// </summary>
		public BaseNetworkInfo InsertNetwork(BaseNetworkInfo info)
		{
			if (info.ID > 0 && GetNetworkById(info.ID) != null)
				throw new ArgumentException("Network " + info.ID + " exists already");
			Save("Networks", info);
			Changed(info, EntityAction.Insert);
			return info;
		}

		/// <summary>
		/// Stores a network's settings and returns them.
		/// </summary>
		public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info)
		{
			if (GetNetworkById(info.ID) == null)
				throw new ArgumentException("No network " + info.ID);
			Save("Networks", info);
			Changed(info, EntityAction.Update);
			return info;
		}

		/// <summary>
		/// Stores a network's settings with whether it is hidden from the lists of clients.
		/// </summary>
		public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden)
		{
			info.bHidden = hidden;
			return UpdateNetwork(info);
		}

		/// <summary>
		/// Stores the state of a network (no change notice: the state changes often).
		/// </summary>
		public void UpdateNetworkStatus(int id, eNetworkStatus status)
		{
			Change<BaseNetworkInfo>("Networks", id, info => info.wStatus = (byte)status);
		}

		/// <summary>
		/// Deletes a network with its panels, their jobs and its daylight settings.
		/// </summary>
		public void DeleteNetwork(BaseNetworkInfo info)
		{
			PanelsDB.Instance.DeletePanelsByNet(info.ID);
			DownloadDB.Instance.DeleteDownloadByNetwork(info.ID);
			NetworksDaylightDB.Instance.DeleteNetworksDaylight(info.ID);
			Delete("Networks", "ID = @p0", info.ID);
			Changed(info, EntityAction.Delete);
		}

		public void DeleteNetwork(int id)
		{
			DeleteNetwork(GetNetworkById(id) ?? new BaseNetworkInfo { ID = id });
		}

		/// <summary>
		/// Asks the network's engine to search for panels (StartedFindPanel).
		/// </summary>
		public void StartFindPanel(NetworkInfo info)
		{
			StartedFindPanel?.Invoke(this, new EntityEventArgs(info, info.ID));
		}

		/// <summary>
		/// Asks the network's engine to stop searching for panels (StoppedFindPanel).
		/// </summary>
		public void StopFindPanel(NetworkInfo info)
		{
			StoppedFindPanel?.Invoke(this, new EntityEventArgs(info, info.ID));
		}
	}
}
