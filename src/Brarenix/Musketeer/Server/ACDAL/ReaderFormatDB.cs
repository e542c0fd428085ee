using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The custom card formats of the readers; each is made of rules (ReaderFormatRulesDB).
	/// </summary>
	public class ReaderFormatDB : BaseDB<ReaderFormatDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ReaderFormats") }; }
		}

		/// <summary>
		/// The format of each card type (eCardType), under the type's number, by which the
		/// networks look up the format of a card they send. In its plainest form: the card's code
		/// as it is, its 8 bytes all data bits (one rule of 64 'D').
		/// </summary>
		protected override void Seed(SqliteConnection con)
		{
			foreach (eCardType type in Enum.GetValues(typeof(eCardType)))
			{
				var format = new ReaderFormatInfo { ID = (int)type, tDesc = type.ToString(), wNumberOfBytes = 8 };
				format.Rules = new[] { new ReaderRuleDataInfo { wByte = Encoding.ASCII.GetBytes(new string('D', 64)) } };
				Execute(con, "INSERT OR IGNORE INTO ReaderFormats (ID, Data) VALUES (@p0, @p1)", format.ID, Serialize(format));
			}
		}

		public override int GetFreeID()
		{
			return FreeId("ReaderFormats");
		}

		public ReaderFormatInfo[] GetReaderFormats()
		{
			return Select<ReaderFormatInfo>("ReaderFormats");
		}

		public ReaderFormatInfo GetReaderFormatByID(int ID)
		{
			return SelectById<ReaderFormatInfo>("ReaderFormats", ID);
		}

		/// <summary>
		/// Stores a new format and returns its id.
		/// </summary>
		public int InsertReaderFormat(ReaderFormatInfo ReaderFormat)
		{
			ReaderFormat.ID = 0;
			return Save("ReaderFormats", ReaderFormat);
		}

		public void UpdateReaderFormat(ReaderFormatInfo ReaderFormat)
		{
			if (GetReaderFormatByID(ReaderFormat.ID) == null)
				throw new ArgumentException("No reader format " + ReaderFormat.ID);
			Save("ReaderFormats", ReaderFormat);
		}

		/// <summary>
		/// Deletes a format with its rules.
		/// </summary>
		public void DeleteReaderFormat(int idReaderFormat)
		{
			foreach (ReaderFormatRuleInfo rule in ReaderFormatRulesDB.Instance.GetReaderFormatRuleByReaderFormatId(idReaderFormat))
				ReaderFormatRulesDB.Instance.DeleteReaderFormatRule(rule.ID);
			Delete("ReaderFormats", "ID = @p0", idReaderFormat);
		}
	}
}
