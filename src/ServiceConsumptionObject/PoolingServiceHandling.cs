using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Brarenix.Musketeer.Shared.RILShared;

namespace ServiceConsumptionObject
{
	/// <summary>
	/// The pool of the client sessions that consume the hosted services and are called back by
	/// them: each plate-reader client that registers with LprService leaves its callback channel
	/// here under its name. Dispose, at the end of hosting, closes every pooled channel.
	/// </summary>
	internal sealed class PoolingServiceHandling : IDisposable
	{
		public static PoolingServiceHandling Instance { get; } = new PoolingServiceHandling();

		private readonly object sync = new object();
		private readonly Dictionary<string, object> callbacks = new Dictionary<string, object>();

		private PoolingServiceHandling()
		{
		}

		/// <summary>
		/// Pools a client's callback channel under its name; a second registration of the same
		/// name replaces the first.
		/// </summary>
		public void Add(string name, object callback)
		{
			lock (sync)
				callbacks[name ?? string.Empty] = callback;
		}

		public void Remove(string name)
		{
			lock (sync)
				callbacks.Remove(name ?? string.Empty);
		}

		/// <summary>
		/// Calls each pooled callback of type T but the one of the sender. A channel that fails or
		/// is no longer open is dropped from the pool.
		/// </summary>
		public void Broadcast<T>(object sender, Action<T> call) where T : class
		{
			KeyValuePair<string, object>[] pooled;
			lock (sync)
				pooled = callbacks.ToArray();
			foreach (var entry in pooled)
			{
				var callback = entry.Value as T;
				if (callback == null || ReferenceEquals(entry.Value, sender))
					continue;
				var channel = entry.Value as ICommunicationObject;
				try
				{
					if (channel != null && channel.State != CommunicationState.Opened)
						throw new CommunicationObjectAbortedException(entry.Key + " is " + channel.State);
					call(callback);
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
					lock (sync)
					{
						if (callbacks.TryGetValue(entry.Key, out object current) && ReferenceEquals(current, entry.Value))
							callbacks.Remove(entry.Key);
					}
				}
			}
		}

		public void Dispose()
		{
			object[] pooled;
			lock (sync)
			{
				pooled = callbacks.Values.ToArray();
				callbacks.Clear();
			}
			foreach (var channel in pooled.OfType<ICommunicationObject>())
			{
				try
				{
					channel.Abort();
				}
				catch (Exception ex)
				{
					RILCommonDebug.ErrorLog(ex);
				}
			}
		}
	}
}
