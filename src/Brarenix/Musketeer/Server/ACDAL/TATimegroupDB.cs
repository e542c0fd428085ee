using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The time groups: users who keep one schedule and clock at the group's readers.
	/// </summary>
	public class TATimegroupDB : BaseDB<TATimegroupDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("TATimegroups", "IdSchedule INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("TATimegroups");
		}

		public TATimegroupInfo[] GetTimegroups()
		{
			return Select<TATimegroupInfo>("TATimegroups");
		}

		public TATimegroupInfo GetTimegroupById(int IdTimegroup)
		{
			return SelectById<TATimegroupInfo>("TATimegroups", IdTimegroup);
		}

		/// <summary>
		/// The time group of a user, or null. A user is in one group at most.
		/// </summary>
		internal TATimegroupInfo GetTimegroupByUser(int IdUser)
		{
			return GetTimegroups().FirstOrDefault(g => g.IdUsers.Contains(IdUser));
		}

		/// <summary>
		/// Stores a new time group and returns its id. A user of the group leaves any other group.
		/// </summary>
		public int InsertTimegroup(TATimegroupInfo info)
		{
			if (info.ID > 0 && GetTimegroupById(info.ID) != null)
				info.ID = 0;
			int id = Save("TATimegroups", info, "IdSchedule", info.IdSchedule);
			RemoveUsersFromOtherGroups(info);
			return id;
		}

		public void UpdateTimegroup(TATimegroupInfo info)
		{
			if (GetTimegroupById(info.ID) == null)
				throw new ArgumentException("No time group " + info.ID);
			Save("TATimegroups", info, "IdSchedule", info.IdSchedule);
			RemoveUsersFromOtherGroups(info);
		}

		private void RemoveUsersFromOtherGroups(TATimegroupInfo info)
		{
			foreach (TATimegroupInfo other in GetTimegroups().Where(g => g.ID != info.ID && g.IdUsers.Intersect(info.IdUsers).Any()))
			{
				other.IdUsers = other.IdUsers.Except(info.IdUsers).ToArray();
				Save("TATimegroups", other, "IdSchedule", other.IdSchedule);
			}
		}

		/// <summary>
		/// Deletes a time group with its readers.
		/// </summary>
		public void DeleteTimegroup(int IdTimegroup)
		{
			Delete("TATimegroups", "ID = @p0", IdTimegroup);
			TAReadersDB.Instance.DeleteTAReaders(IdTimegroup);
		}

		/// <summary>
		/// The users of a department (every user when IdDep is 0 or less) with their time group, in
		/// one table "TAUsers": IdUser, tUser, IdDepartment, IdTimegroup (0 for none) and tTimegroup.
		/// </summary>
		public DataSet GetTAUsersDSByDep(int IdDep)
		{
			var table = new DataTable("TAUsers");
			table.Columns.Add("IdUser", typeof(int));
			table.Columns.Add("tUser", typeof(string));
			table.Columns.Add("IdDepartment", typeof(int));
			table.Columns.Add("IdTimegroup", typeof(int));
			table.Columns.Add("tTimegroup", typeof(string));
			TATimegroupInfo[] groups = GetTimegroups();
			foreach (EmployeeInfo emp in TAReportDB.Instance.ReadEmployees().Where(e => IdDep <= 0 || e.IdDepartment == IdDep))
			{
				TATimegroupInfo group = groups.FirstOrDefault(g => g.IdUsers.Contains(emp.ID));
				table.Rows.Add(emp.ID, emp.tDesc, emp.IdDepartment, group != null ? group.ID : 0, group != null ? group.tDesc : string.Empty);
			}
			var ds = new DataSet("TAUsers");
			ds.Tables.Add(table);
			return ds;
		}
	}
}
