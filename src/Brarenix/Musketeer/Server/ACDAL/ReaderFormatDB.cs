using System;
using System.Collections.Generic;
using System.Linq;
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
