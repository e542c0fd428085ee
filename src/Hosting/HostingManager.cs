using System;
using System.Globalization;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;
using ConfigCache;

namespace Hosting
{
	/// <summary>
	/// Starts and stops everything the server serves to its clients: the WCF services of
	/// Wcf_Hosting (endpoints in the program's config file) and the Remoting channel of
	/// RemotingServer, where clients register for the server's events (port: setting
	/// RemotingPort, on 127.0.0.1).
	/// </summary>
	internal sealed class HostingManager
	{
		/// <summary>
		/// The Remoting port when the settings name none.
		/// </summary>
		public const int DefaultRemotingPort = 48733;

		private static readonly HostingManager instance = new HostingManager();

		private readonly object sync = new object();
		private bool hosting;

		private HostingManager()
		{
		}

		public static HostingManager GetInstance()
		{
			return instance;
		}

		public bool IsHosting()
		{
			lock (sync)
				return hosting;
		}

		/// <summary>
		/// The Remoting port of the settings.
		/// </summary>
		public static int RemotingPort
		{
			get
			{
				string value = SettingsStore.GetValueOrDefault("RemotingPort", DefaultRemotingPort.ToString(CultureInfo.InvariantCulture));
				return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int port) ? port : DefaultRemotingPort;
			}
		}

		/// <summary>
		/// Opens the WCF hosts and the Remoting channel. A part that fails to open is logged and
		/// the rest still opens; Wcf_Hosting's health check restarts a faulted WCF host.
		/// </summary>
		public void StartHosting()
		{
			lock (sync)
			{
				if (hosting)
					return;
				Wcf_Hosting.Instance.StartHosting();
				try
				{
					RemotingServer.Instance.StartListening(RemotingPort);
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
				hosting = true;
			}
		}

		public void StopHosting()
		{
			lock (sync)
			{
				if (!hosting)
					return;
				try
				{
					RemotingServer.Instance.StopListening();
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
				Wcf_Hosting.Instance.StopHosting();
				hosting = false;
			}
		}
	}
}
