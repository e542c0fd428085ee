/*
 * Keeps club card designs, each serialized whole into the Data column of the CardClubDesigns
 * table, through the BaseDB helpers on the shared catalog. The one Instance creates the table the
 * first time it opens the database file. Insert clears the id so that Save assigns one, while
 * Update first checks that the id is stored and throws if it isn't.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The club card designs.
	/// </summary>
	public class CardClubDesignDB : BaseDB<CardClubDesignDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("CardClubDesigns") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("CardClubDesigns");
		}

		public CardClubDesignInfo[] GetCardClubDesign()
		{
			return Select<CardClubDesignInfo>("CardClubDesigns");
		}

		public CardClubDesignInfo GetCardClubDesignById(int id)
		{
			return SelectById<CardClubDesignInfo>("CardClubDesigns", id);
		}

		public bool GetCardClubDesignsExist()
		{
			return Scalar("SELECT 1 FROM CardClubDesigns LIMIT 1") != null;
		}

		/// <summary>
		/// Stores a new club card design and returns its id.
		/// </summary>
		public int InsertCardClubDesign(CardClubDesignInfo info)
		{
			// With ID 0, Save takes MAX(ID) + 1 rather than the smallest gap that GetFreeID finds:
			// with ids 1 and 3 stored, Insert gives 4 where GetFreeID gives 2.
			info.ID = 0;
			return Save("CardClubDesigns", info);
		}

		public void UpdateCardClubDesign(CardClubDesignInfo info)
		{
			if (GetCardClubDesignById(info.ID) == null)
				throw new ArgumentException("No club card design " + info.ID);
			Save("CardClubDesigns", info);
		}

		public void DeleteCardClubDesign(int id)
		{
			Delete("CardClubDesigns", "ID = @p0", id);
		}
	}
}
