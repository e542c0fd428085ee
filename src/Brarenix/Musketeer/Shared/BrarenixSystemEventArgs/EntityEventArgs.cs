using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// One entity that was changed, acted on or reported, with the id it concerns.
	/// </summary>
	[Serializable]
	public class EntityEventArgs : EventArgs
	{
		/// <summary>
		/// The entity.
		/// </summary>
		public BaseEntityInfo ent;

		/// <summary>
		/// The id the event concerns: the entity's own, or that of the panel or network it belongs to.
		/// </summary>
		public int id;

		/// <summary>
		/// Args of a derived kind that carry no entity.
		/// </summary>
		public EntityEventArgs()
		{
		}

		public EntityEventArgs(BaseEntityInfo ent) : this(ent, ent == null ? 0 : ent.ID)
		{
		}

		public EntityEventArgs(BaseEntityInfo[] entArr) : this(entArr, 0)
		{
		}

		/// <summary>
		/// Args of a backup, import or clear of the database: id is what it takes (eBackupType).
		/// </summary>
		public EntityEventArgs(eBackupType type) : this((BaseEntityInfo)null, (int)type)
		{
		}

		public EntityEventArgs(BaseEntityInfo ent, int id)
		{
			this.ent = ent;
			this.id = id;
		}

		/// <summary>
		/// The entities, when the event concerns several at once.
		/// </summary>
		public BaseEntityInfo[] entArr;

		public EntityEventArgs(BaseEntityInfo[] entArr, int id)
		{
			this.entArr = entArr;
			this.id = id;
		}
	}
}
