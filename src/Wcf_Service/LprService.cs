using System;
using System.ServiceModel;
using Brarenix.Musketeer.Server.ServiceReference1;
using Brarenix.Musketeer.Shared.RILShared;
using ServiceConsumptionObject;

namespace Wcf_Service
{
	/// <summary>
	/// What a plate-reader client sent to LprService: one of plate data (Args), an image (Image)
	/// or a plate-code format (FormatCode), with the name the client registered under.
	/// </summary>
	public sealed class LprDataEventArgs : EventArgs
	{
		public string ClientName { get; set; }
		public string[] Args { get; set; }
		public byte[] Image { get; set; }
		public string FormatCode { get; set; }
	}

	/// <summary>
	/// The plate-reader service (contract ILprData of ServiceReference1): plate-reader clients
	/// register under a name, keep their session alive, and send plate data, images and plate-code
	/// formats. What one client sends is called back to every other registered client
	/// (ILprDataCallback) and handed to the program through DataReceived. One instance serves one
	/// client session.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class LprService : ILprData
	{
		/// <summary>
		/// Raised for everything a plate-reader client sends; the program's plate-reader handling
		/// subscribes here.
		/// </summary>
		public static event EventHandler<LprDataEventArgs> DataReceived;

		/// <summary>
		/// When a session last called the service, for the keep-alive.
		/// </summary>
		public DateTime LastSeen { get; private set; } = DateTime.Now;

		private string name;
		private ILprDataCallback callback;

		public void RegisterClient(string name)
		{
			LastSeen = DateTime.Now;
			this.name = name;
			callback = OperationContext.Current.GetCallbackChannel<ILprDataCallback>();
			PoolingServiceHandling.Instance.Add(name, callback);
			RILCommonDebug.DBG("LprService: client " + name + " registered");
		}

		public void UnRegisterClient(string name)
		{
			LastSeen = DateTime.Now;
			PoolingServiceHandling.Instance.Remove(name);
			RILCommonDebug.DBG("LprService: client " + name + " unregistered");
		}

		public void SendLPRData(string[] args)
		{
			LastSeen = DateTime.Now;
			Hand(new LprDataEventArgs { Args = args });
			PoolingServiceHandling.Instance.Broadcast<ILprDataCallback>(callback, c => c.OnCallBack(args));
		}

		public void SendImageData(byte[] imageData)
		{
			LastSeen = DateTime.Now;
			Hand(new LprDataEventArgs { Image = imageData });
			PoolingServiceHandling.Instance.Broadcast<ILprDataCallback>(callback, c => c.OnImageCallBack(imageData));
		}

		public void SendPlateCodeFormat(string formatCode)
		{
			LastSeen = DateTime.Now;
			Hand(new LprDataEventArgs { FormatCode = formatCode });
			PoolingServiceHandling.Instance.Broadcast<ILprDataCallback>(callback, c => c.OnPlateFormatCallBack(formatCode));
		}

		/// <summary>
		/// Only keeps the session from timing out: any call resets the binding's inactivity timer.
		/// </summary>
		public void KeepSessionAlive()
		{
			LastSeen = DateTime.Now;
		}

		private void Hand(LprDataEventArgs args)
		{
			args.ClientName = name;
			try
			{
				DataReceived?.Invoke(this, args);
			}
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex);
			}
		}
	}
}
