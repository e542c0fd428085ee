using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Threading.Tasks;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;
using Brarenix.Musketeer.Shared.RILShared;
using ConfigCache;

namespace Brarenix.Musketeer.Shared.Net_Remoting
{
	/// <summary>
	/// Pushes the server's events to its clients over .NET Remoting. StartListening serves this
	/// object on a TCP channel on 127.0.0.1 under the name ObjectUri; a client gets it with
	/// Activator.GetObject(typeof(CommServer), "tcp://127.0.0.1:PORT/CommServer") and calls
	/// Register with its ICommClient. Each Fire* member makes a RemotingMessage and hands it to
	/// SendMessage, which queues it; one worker thread delivers the messages in order to every
	/// registered client and drops a client that can no longer be reached. FireEmailMessage sends
	/// an e-mail through the SMTP server of the settings (SmtpServer, SmtpPort, SmtpSender).
	/// </summary>
	public abstract class CommServer : MarshalByRefObject
	{
		public const string ObjectUri = "CommServer";

		private readonly object sync = new object();
		private readonly List<ICommClient> clients = new List<ICommClient>();
		private readonly BlockingCollection<RemotingMessage> queue = new BlockingCollection<RemotingMessage>();
		private TcpChannel channel;

		protected CommServer()
		{
			var worker = new Thread(Deliver) { IsBackground = true, Name = "CommServer" };
			worker.Start();
		}

		/// <summary>
		/// The object lives as long as the process; Remoting must not collect it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Channel

		/// <summary>
		/// Serves this object on a TCP channel bound to 127.0.0.1 at port. The channel's
		/// formatter accepts the clients' callback objects.
		/// </summary>
		public void StartListening(int port)
		{
			lock (sync)
			{
				if (channel != null)
					return;
				IDictionary props = new Hashtable
				{
					["name"] = ObjectUri + port.ToString(CultureInfo.InvariantCulture),
					["port"] = port,
					["bindTo"] = "127.0.0.1",
					["machineName"] = "127.0.0.1"
				};
				var serverSinks = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
				var tcp = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSinks);
				ChannelServices.RegisterChannel(tcp, false);
				try
				{
					RemotingServices.Marshal(this, ObjectUri, typeof(CommServer));
				}
				catch
				{
					ChannelServices.UnregisterChannel(tcp);
					throw;
				}
				channel = tcp;
				RILCommonDebug.DBG("CommServer listens on 127.0.0.1:" + port);
			}
		}

		public void StopListening()
		{
			lock (sync)
			{
				if (channel == null)
					return;
				RemotingServices.Disconnect(this);
				channel.StopListening(null);
				ChannelServices.UnregisterChannel(channel);
				channel = null;
				clients.Clear();
			}
		}

		public bool IsListening
		{
			get
			{
				lock (sync)
					return channel != null;
			}
		}

		#endregion

		#region Clients

		public void Register(ICommClient client)
		{
			if (client == null)
				throw new ArgumentNullException(nameof(client));
			lock (sync)
			{
				if (!clients.Contains(client))
					clients.Add(client);
			}
		}

		public void Unregister(ICommClient client)
		{
			lock (sync)
				clients.Remove(client);
		}

		public int ClientCount
		{
			get
			{
				lock (sync)
					return clients.Count;
			}
		}

		/// <summary>
		/// Queues a message for every registered client.
		/// </summary>
		protected virtual void SendMessage(RemotingMessage message)
		{
			if (message != null)
				queue.Add(message);
		}

		private void Deliver()
		{
			foreach (RemotingMessage message in queue.GetConsumingEnumerable())
			{
				ICommClient[] targets;
				lock (sync)
					targets = clients.ToArray();
				foreach (ICommClient client in targets)
				{
					try
					{
						client.OnEvent(message);
					}
					catch (Exception ex)
					{
						// A client that has gone away is dropped so that it does not hold up
						// the others at every event.
						RILCommonDebug.ErrorLog(ex);
						Unregister(client);
					}
				}
			}
		}

		#endregion

		#region Fire

		private void Fire(EventType type, EventArgs args)
		{
			try
			{
				SendMessage(new RemotingMessage(type, args));
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}

		private void FireDevice(EventType type, AC215Commands cmd, BaseEntityInfo info)
		{
			Fire(type, new DeviceEventArgs(cmd, new[] { info }, true));
		}

		public void FireAccessEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.AccessEvent, cmd, info);
		}

		public void FireAlarmsEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.Alarm, cmd, info);
		}

		public void FirePoolingEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.Pooling, cmd, info);
		}

		public void FirePanelStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.PanelStatus, cmd, info);
		}

		public void FireNetworkStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.NetworkStatus, cmd, info);
		}

		public void FireInputStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.InputStatus, cmd, info);
		}

		public void FireOutputStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.OutputStatus, cmd, info);
		}

		public void FireDoorStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.DoorStatus, cmd, info);
		}

		public void FireReaderStatusEvent(AC215Commands cmd, BaseEntityInfo info)
		{
			FireDevice(EventType.ReaderStatus, cmd, info);
		}

		public void FireDeviceEvent(AC215Commands cmd, BaseEntityInfo[] infos, bool received)
		{
			Fire(EventType.DeviceEvent, new DeviceEventArgs(cmd, infos, received));
		}

		public void FireAlarmsEventUpdated(BaseEntityInfo info)
		{
			Fire(EventType.AlarmsUpdated, new EntityEventArgs(info));
		}

		public void FireAntipassEventUpdated(BaseEntityInfo info)
		{
			Fire(EventType.AntipassUpdated, new EntityEventArgs(info));
		}

		public void FireServerStatusChanged(ServerStatusChangedEventArgs args)
		{
			Fire(EventType.ServerStatus, args);
		}

		public void FireEntitiesChanged(EntitiesChangedEventArgs args)
		{
			Fire(EventType.EntitiesChanged, args);
		}

		public void FireDBEvent(eDataBaseAction action, bool done)
		{
			Fire(EventType.DBEvent, new EntityEventArgs((BaseEntityInfo)null, (int)action));
			RILCommonDebug.DBG("DB event " + action + (done ? " done" : " started"));
		}

		public void FireWatchdogMessage(WatchdogMessageEventArgs args)
		{
			Fire(EventType.WatchdogMessage, args);
		}

		public void FireLanguageChanged(LanguageChangedEventArgs args)
		{
			Fire(EventType.LanguageChanged, args);
		}

		public void FireSystemEvent(SystemEventArgs args)
		{
			Fire(EventType.SystemEvent, args);
		}

		public void FireModemCommandStatus(eModemStatus status, int networkId)
		{
			// The network's id, with the modem status as the entity's status.
			Fire(EventType.ModemCommandStatus, new EntityEventArgs(new BaseEntityInfo { ID = networkId, wStatus = (byte)status }, networkId));
		}

		public void FireImportOldDBStatus(ImportOldDBArgs args)
		{
			Fire(EventType.ImportOldDBStatus, args);
		}

		#endregion

		#region E-mail

		/// <summary>
		/// Sends an e-mail notification through the SMTP server of the settings, in the
		/// background; failures are logged. Nothing is sent while the settings name no server or
		/// the message has no recipient. The clients are told of the message too.
		/// </summary>
		public Task FireEmailMessage(EmailMessageEventArgs args)
		{
			Fire(EventType.EmailMessage, args);
			string server = SettingsStore.GetValueOrDefault("SmtpServer", string.Empty);
			string[] recipients = (args?.Recipients ?? string.Empty)
				.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
			if (string.IsNullOrEmpty(server) || recipients.Length == 0)
				return Task.FromResult(0);
			int port = int.TryParse(SettingsStore.GetValueOrDefault("SmtpPort", "25"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int p) ? p : 25;
			string sender = SettingsStore.GetValueOrDefault("SmtpSender", "server@localhost");
			return Task.Run(() =>
			{
				try
				{
					using (var mail = new MailMessage())
					using (var smtp = new SmtpClient(server, port))
					{
						mail.From = new MailAddress(sender);
						foreach (string recipient in recipients)
							mail.To.Add(recipient);
						mail.Subject = args.Subject ?? string.Empty;
						mail.Body = args.Body ?? string.Empty;
						if (!string.IsNullOrEmpty(args.Categories))
							mail.Headers.Add("Keywords", args.Categories);
						foreach (EmailMessageAttachementInfo attachment in args.Attachments ?? new EmailMessageAttachementInfo[0])
						{
							if (attachment?.Data == null)
								continue;
							string type = attachment.AttachementType == EmailMessageAttachementType.Image ? "image/jpeg" : "application/octet-stream";
							mail.Attachments.Add(new Attachment(new MemoryStream(attachment.Data), attachment.Name, type));
						}
						smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
						smtp.Send(mail);
					}
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			});
		}

		#endregion
	}
}
