using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Base of every entity the server keeps in its database and hands to clients and networks.
	/// </summary>
	[Serializable]
	[System.Runtime.Serialization.KnownType(nameof(KnownEntityTypes))]
	public class BaseEntityInfo
	{
		/// <summary>
		/// Every public entity type, so that a WCF client of the facade receives the derived
		/// entity where a contract declares its base.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<Type> KnownEntityTypes()
		{
			foreach (Type type in typeof(BaseEntityInfo).Assembly.GetTypes())
			{
				if (type.IsPublic && !type.IsAbstract && !type.IsGenericTypeDefinition && type.IsSerializable
					&& type != typeof(BaseEntityInfo) && typeof(BaseEntityInfo).IsAssignableFrom(type))
					yield return type;
			}
		}

		/// <summary>
		/// The date that stands for "no date" (e.g. an HLX panel whose clock was never set).
		/// </summary>
		public static readonly DateTime DEFAULT_DATE = new DateTime(1900, 1, 1);

		public int ID;

		/// <summary>
		/// The entity's description, as the user named it.
		/// </summary>
		public string tDesc = string.Empty;

		/// <summary>
		/// Whether the entity is switched on (networks, panels); setting another value raises
		/// EnabledChanged.
		/// </summary>
		public bool bEnabled { get { return enabled; } set { bool prev = enabled; enabled = value; if (prev != value) RaiseEnabledChanged(); } }
		private bool enabled;

		/// <summary>
		/// The entity's state (eNetworkStatus, ePanelStatus); setting another value raises
		/// StatusChanged.
		/// </summary>
		public byte wStatus { get { return status; } set { byte prev = status; status = value; if (prev != value) RaiseStatusChanged(prev); } }
		private byte status;

		/// <summary>
		/// Raised when an entity that can be switched on and off is switched (networks, panels).
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<EventArgs> EnabledChanged;

		/// <summary>
		/// Raised when an entity that has a state gets another one (networks, panels).
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<EntityStatusChangedEventArgs> StatusChanged;

		protected void RaiseEnabledChanged()
		{
			EnabledChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseStatusChanged(byte prev)
		{
			StatusChanged?.Invoke(this, new EntityStatusChangedEventArgs(prev));
		}

		/// <summary>
		/// A copy with the same values and no subscribers.
		/// </summary>
		public virtual object Clone()
		{
			BaseEntityInfo copy = (BaseEntityInfo)MemberwiseClone();
			copy.EnabledChanged = null;
			copy.StatusChanged = null;
			return copy;
		}

		/// <summary>
		/// The value of a byte of two BCD digits, e.g. 0x45 gives 45.
		/// </summary>
		public static int FromBcd(byte value)
		{
			return (value >> 4) * 10 + (value & 0x0F);
		}

		/// <summary>
		/// The sources of events the server makes itself (EventPanelInfo.iEventSource).
		/// </summary>
		public enum eSVRType : byte
		{
			RDS = 1
		}
	}
}
