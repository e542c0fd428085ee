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

		public BaseEntityInfo[] Entities { get; private set; }

		public EntityType Type { get; private set; }

		public EntityAction Action { get; private set; }
	}
}
