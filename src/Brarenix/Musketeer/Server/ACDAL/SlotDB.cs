using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The slots of the panels: under which number each panel keeps a card (SlotCards) or a user (SlotUsers). A slot of a panel holds one card or user.
	/// </summary>
	public class SlotDB : BaseDB<SlotDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					"CREATE TABLE IF NOT EXISTS SlotCards (IdPanel INTEGER NOT NULL, IdSlot INTEGER NOT NULL, IdEntity INTEGER NOT NULL, PRIMARY KEY (IdPanel, IdSlot))",
					"CREATE TABLE IF NOT EXISTS SlotUsers (IdPanel INTEGER NOT NULL, IdSlot INTEGER NOT NULL, IdEntity INTEGER NOT NULL, PRIMARY KEY (IdPanel, IdSlot))"
				};
			}
		}

		private int Find(string sql, params object[] values)
		{
			object res = Scalar(sql, values);
			return res == null ? 0 : Convert.ToInt32(res);
		}

		private SlotInfo[] All(string table)
		{
			return Query(r => new SlotInfo { IdPanel = Convert.ToInt32(r["IdPanel"]), IdSlot = Convert.ToInt32(r["IdSlot"]), IdEntity = Convert.ToInt32(r["IdEntity"]) },
				"SELECT IdPanel, IdSlot, IdEntity FROM " + table + " ORDER BY IdPanel, IdSlot").ToArray();
		}

		/// <summary>
		/// Takes a free slot: false when the panel's slot is taken already.
		/// </summary>
		private bool Insert(string table, SlotInfo info)
		{
			return Execute("INSERT OR IGNORE INTO " + table + " (IdPanel, IdSlot, IdEntity) VALUES (@p0, @p1, @p2)", info.IdPanel, info.IdSlot, info.IdEntity) == 1;
		}

		/// <summary>
		/// Puts another card or user in a slot: false when the slot is not taken.
		/// </summary>
		private bool Update(string table, SlotInfo info)
		{
			return Execute("UPDATE " + table + " SET IdEntity = @p2 WHERE IdPanel = @p0 AND IdSlot = @p1", info.IdPanel, info.IdSlot, info.IdEntity) == 1;
		}

		private void Remove(string table, SlotInfo info)
		{
			Execute("DELETE FROM " + table + " WHERE IdPanel = @p0 AND IdSlot = @p1", info.IdPanel, info.IdSlot);
		}

		/// <summary>
		/// The card in a panel's slot, 0 for none.
		/// </summary>
		public int GetCardIdBySlot(int slot, int pnlid)
		{
			return Find("SELECT IdEntity FROM SlotCards WHERE IdPanel = @p0 AND IdSlot = @p1", pnlid, slot);
		}

		/// <summary>
		/// The slot of a card in a panel, 0 for none.
		/// </summary>
		public int GetSlotCardById(int card, int pnlid)
		{
			return Find("SELECT MIN(IdSlot) FROM SlotCards WHERE IdPanel = @p0 AND IdEntity = @p1", pnlid, card);
		}

		public SlotInfo[] GetSlotCards()
		{
			return All("SlotCards");
		}

		/// <summary>
		/// The slot of a user in a panel, 0 for none.
		/// </summary>
		public int GetSlotUserById(int usr, int pnl)
		{
			return Find("SELECT MIN(IdSlot) FROM SlotUsers WHERE IdPanel = @p0 AND IdEntity = @p1", pnl, usr);
		}

		public SlotInfo[] GetSlotUsers()
		{
			return All("SlotUsers");
		}

		/// <summary>
		/// The user in a panel's slot, 0 for none.
		/// </summary>
		public int GetUserIdBySlot(int usrslot, int pnlid)
		{
			return Find("SELECT IdEntity FROM SlotUsers WHERE IdPanel = @p0 AND IdSlot = @p1", pnlid, usrslot);
		}

		public void DeleteSlotCard(SlotInfo info)
		{
			Remove("SlotCards", info);
		}

		public void DeleteSlotUser(SlotInfo info)
		{
			Remove("SlotUsers", info);
		}

		/// <summary>
		/// Frees every slot of a panel (deleted: a new panel may get its id).
		/// </summary>
		internal void DeleteSlotsByPanel(int pnlid)
		{
			Execute("DELETE FROM SlotCards WHERE IdPanel = @p0", pnlid);
			Execute("DELETE FROM SlotUsers WHERE IdPanel = @p0", pnlid);
		}

		public bool InsertSlotCard(SlotInfo info)
		{
			return Insert("SlotCards", info);
		}

		public bool InsertSlotUser(SlotInfo info)
		{
			return Insert("SlotUsers", info);
		}

		public bool UpdateSlotCard(SlotInfo info)
		{
			return Update("SlotCards", info);
		}

		public bool UpdateSlotUser(SlotInfo info)
		{
			return Update("SlotUsers", info);
		}

		/// <summary>
		/// Frees the card slots of a panel (0: of every panel) whose cards no longer exist.
		/// </summary>
		public void UpdateAllSlots(int IdPanel)
		{
			var cards = new HashSet<int>(CardsDB.Instance.GetCards().Select(c => c.ID));
			foreach (SlotInfo slot in GetSlotCards())
				if ((IdPanel == 0 || slot.IdPanel == IdPanel) && !cards.Contains(slot.IdEntity))
					DeleteSlotCard(slot);
		}
	}
}
