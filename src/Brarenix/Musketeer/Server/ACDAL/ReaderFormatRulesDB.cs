/*
 * Stores the rules of the custom card formats in the ReaderFormatRules table, each row tied to its
 * format through the IdReaderFormat column. Inserting checks that the format exists, updating
 * checks that the rule exists, and either throws ArgumentException when it does not. Deleting a
 * rule removes its data rows through ReaderRuleDataDB before the rule itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The rules of the custom card formats; a rule's data are in ReaderRuleDataDB.
	/// </summary>
	public class ReaderFormatRulesDB : BaseDB<ReaderFormatRulesDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ReaderFormatRules", "IdReaderFormat INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("ReaderFormatRules");
		}

		public ReaderFormatRuleInfo[] GetReaderFormatRuleByReaderFormatId(int id)
		{
			return Select<ReaderFormatRuleInfo>("ReaderFormatRules", "IdReaderFormat = @p0", id);
		}

		public ReaderFormatRuleInfo GetReaderFormatRuleByID(int ID)
		{
			return SelectById<ReaderFormatRuleInfo>("ReaderFormatRules", ID);
		}

		/// <summary>
		/// Stores a new rule of a format that exists and returns its id.
		/// </summary>
		public int InsertReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
		{
			if (ReaderFormatDB.Instance.GetReaderFormatByID(ReaderFormatRule.IdReaderFormat) == null)
				throw new ArgumentException("No reader format " + ReaderFormatRule.IdReaderFormat);
			ReaderFormatRule.ID = 0;
			// IdReaderFormat is written as its own column so that
			// GetReaderFormatRuleByReaderFormatId can filter on it.
			return Save("ReaderFormatRules", ReaderFormatRule, "IdReaderFormat", ReaderFormatRule.IdReaderFormat);
		}

		public void UpdateReaderFormatRule(ReaderFormatRuleInfo ReaderFormatRule)
		{
			if (GetReaderFormatRuleByID(ReaderFormatRule.ID) == null)
				throw new ArgumentException("No reader format rule " + ReaderFormatRule.ID);
			// Rewriting IdReaderFormat moves the rule under whatever format the caller set; unlike
			// insert, that format is not checked here.
			Save("ReaderFormatRules", ReaderFormatRule, "IdReaderFormat", ReaderFormatRule.IdReaderFormat);
		}

		/// <summary>
		/// Deletes a rule with its data.
		/// </summary>
		public void DeleteReaderFormatRule(int idReaderFormatRule)
		{
			// ReaderFormatDB.DeleteReaderFormat calls this for each rule, so deleting a format
			// reaches down to the rules' data.
			foreach (ReaderRuleDataInfo data in ReaderRuleDataDB.Instance.GetReaderRuleByFormatRuleId(idReaderFormatRule))
				ReaderRuleDataDB.Instance.DeleteReaderRule(data.ID);
			Delete("ReaderFormatRules", "ID = @p0", idReaderFormatRule);
		}
	}
}
