/*
 * Stores card design fields as serialized entities in a CardDesignFields table that has no key
 * columns, so rows are found only by id or read all together. Each read, insert, update and delete
 * opens its own connection through BaseDB.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The card design fields.
	/// </summary>
	public class CardDesignFieldDB : BaseDB<CardDesignFieldDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CardDesignFields") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("CardDesignFields");
		}

		public CardDesignFieldInfo[] GetCardDesignField()
		{
			return Select<CardDesignFieldInfo>("CardDesignFields");
		}

		public CardDesignFieldInfo GetCardDesignFieldById(int id)
		{
			return SelectById<CardDesignFieldInfo>("CardDesignFields", id);
		}

		public bool GetCardDesignsExist()
		{
			// Scalar turns an empty result into null, so an empty table gives false.
			return Scalar("SELECT 1 FROM CardDesignFields LIMIT 1") != null;
		}

		/// <summary>
		/// Stores a new card design field and returns its id.
		/// </summary>
		public int InsertCardDesignField(CardDesignFieldInfo info)
		{
			// Zeroing the id makes Save write MAX(ID) + 1 back into info, so any id the caller set
			// is dropped: with ids 2 and 5 stored, the new field gets 6.
			info.ID = 0;
			return Save("CardDesignFields", info);
		}

		public void UpdateCardDesignField(CardDesignFieldInfo info)
		{
			if (GetCardDesignFieldById(info.ID) == null)
				throw new ArgumentException("No card design field " + info.ID);
			Save("CardDesignFields", info);
		}

		public void DeleteCardDesignField(int id)
		{
			Delete("CardDesignFields", "ID = @p0", id);
		}
	}
}
