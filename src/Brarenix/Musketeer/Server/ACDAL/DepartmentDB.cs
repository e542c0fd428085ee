using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The departments of users.
	/// </summary>
	public class DepartmentDB : BaseDB<DepartmentDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Departments", "bVisitor INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Departments");
		}

		/// <summary>
		/// The departments of visitors, or those of employees.
		/// </summary>
		public DepartmentInfo[] GetDepartment(bool bVisitor)
		{
			return Select<DepartmentInfo>("Departments", "bVisitor = @p0", bVisitor ? 1 : 0);
		}

		public DepartmentInfo GetDepartmentById(int id)
		{
			return SelectById<DepartmentInfo>("Departments", id);
		}

		/// <summary>
		/// The ids of the departments that have a user who holds a card. Users are read from the
		/// Employees table (users kept as EmployeeInfo in Data); with no such table there are none.
		/// </summary>
		public int[] GetDepartmentsWithCards()
		{
			var holders = new HashSet<int>(CardsDB.Instance.GetUsedCards().Select(c => c.IdEmpNum));
			if (holders.Count == 0 || Scalar("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = 'Employees'") == null)
				return new int[0];
			return Select<EmployeeInfo>("Employees").Where(e => holders.Contains(e.ID) && e.IdDepartment > 0)
				.Select(e => e.IdDepartment).Distinct().OrderBy(d => d).ToArray();
		}

		/// <summary>
		/// Stores a new department and returns its id.
		/// </summary>
		public int InsertDepartment(DepartmentInfo info)
		{
			info.ID = 0;
			return Save("Departments", info, "bVisitor", info.bVisitor ? 1 : 0);
		}

		public void UpdateDepartment(DepartmentInfo info)
		{
			if (GetDepartmentById(info.ID) == null)
				throw new ArgumentException("No department " + info.ID);
			Save("Departments", info, "bVisitor", info.bVisitor ? 1 : 0);
		}

		public void DeleteDepartment(int id)
		{
			Delete("Departments", "ID = @p0", id);
		}
	}
}
