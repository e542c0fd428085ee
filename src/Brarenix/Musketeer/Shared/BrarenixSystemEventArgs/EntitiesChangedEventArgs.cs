using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// Entities of one kind were inserted, updated or deleted.
	/// </summary>
	[Serializable]
	public class EntitiesChangedEventArgs : EventArgs
	{
		public EntitiesChangedEventArgs(BaseEntityInfo[] entities, EntityType type, EntityAction action)
		{
			Entities = entities;
			Type = type;
			Action = action;
		}

		/// <summary>
		/// A change with the clients' handling of it: reload, whether they read the whole list again
		/// rather than the changed entities; popup, whether they show the change to the operator.
		/// </summary>
		public EntitiesChangedEventArgs(BaseEntityInfo[] entities, EntityType type, EntityAction action, bool reload, bool popup)
			: this(entities, type, action)
		{
			Reload = reload;
			Popup = popup;
		}

		public BaseEntityInfo[] Entities { get; private set; }

		public EntityType Type { get; private set; }

		public EntityAction Action { get; private set; }

		public bool Reload { get; private set; }

		public bool Popup { get; private set; }
	}
}
