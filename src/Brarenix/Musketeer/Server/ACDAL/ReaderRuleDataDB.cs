/*
 * Keeps the data of custom card format rules in the ReaderRuleData table, with the owning rule's
 * id stored in the IdFormatRule column so GetReaderRuleByFormatRuleId can filter on it. Every
 * write goes through Store, which passes that column to Save. Inserts clear the ID first, and
 * updates first check that the row exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The data of the rules of the custom card formats.
	/// </summary>
	public class ReaderRuleDataDB : BaseDB<ReaderRuleDataDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("ReaderRuleData", "IdFormatRule INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("ReaderRuleData");
		}

		private void Store(ReaderRuleDataInfo info)
		{
			Save("ReaderRuleData", info, "IdFormatRule", info.IdFormatRule);
		}

		public ReaderRuleDataInfo[] GetReaderRules()
		{
			return Select<ReaderRuleDataInfo>("ReaderRuleData");
		}

		public ReaderRuleDataInfo GetReaderRuleByID(int ID)
		{
			return SelectById<ReaderRuleDataInfo>("ReaderRuleData", ID);
		}

		public ReaderRuleDataInfo[] GetReaderRuleByFormatRuleId(int iFormatRuleId)
		{
			return Select<ReaderRuleDataInfo>("ReaderRuleData", "IdFormatRule = @p0", iFormatRuleId);
		}

		/// <summary>
		/// Stores new rule data; each gets its id.
		/// </summary>
		public void InsertReaderRuleData(ReaderRuleDataInfo[] ReaderRule)
		{
			foreach (ReaderRuleDataInfo info in ReaderRule)
			{
				// The ID is cleared so Save stores each item as a new row, even one read back from
				// the table. Save then sets the new id on the object.
				info.ID = 0;
				Store(info);
			}
		}

		public void UpdateReaderRule(ReaderRuleDataInfo ReaderRule)
		{
			if (GetReaderRuleByID(ReaderRule.ID) == null)
				throw new ArgumentException("No reader rule " + ReaderRule.ID);
			Store(ReaderRule);
		}

		public void DeleteReaderRule(int idReaderRule)
		{
			Delete("ReaderRuleData", "ID = @p0", idReaderRule);
		}
	}
}
