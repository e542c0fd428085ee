using System;
using System.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The access groups. The readers and times of a group are its reader time zones
	/// (AccReaderTZDB).
	/// </summary>
	public class AccGrpDB : BaseDB<AccGrpDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("AccessGroups") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("AccessGroups");
		}

		public AccGrpInfo[] GetAccessGrp()
		{
			return Select<AccGrpInfo>("AccessGroups");
		}

		public AccGrpInfo GetAccessGrpById(int id)
		{
			return SelectById<AccGrpInfo>("AccessGroups", id);
		}

		/// <summary>
		/// The access groups as a table "AccessGroups" of ID and tDesc.
		/// </summary>
		public DataSet GetAccessGrpDS()
		{
			var table = new DataTable("AccessGroups");
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("tDesc", typeof(string));
			foreach (AccGrpInfo info in GetAccessGrp())
				table.Rows.Add(info.ID, info.tDesc);
			var ds = new DataSet();
			ds.Tables.Add(table);
			return ds;
		}

		/// <summary>
		/// Stores a new access group and returns its id.
		/// </summary>
		public int InsertAccGrp(AccGrpInfo info)
		{
			info.ID = 0;
			return Save("AccessGroups", info);
		}

		public void UpdateAccGrp(AccGrpInfo info)
		{
			if (GetAccessGrpById(info.ID) == null)
				throw new ArgumentException("No access group " + info.ID);
			Save("AccessGroups", info);
		}

		/// <summary>
		/// Deletes an access group with its reader time zones.
		/// </summary>
		public void DeleteAccGrp(int id)
		{
			Delete("AccessGroups", "ID = @p0", id);
			AccReaderTZDB.Instance.DeleteAccReaderTZByAcc(id);
		}
	}
}
