using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The values of the user-defined fields of the users.
	/// </summary>
	public class EmployeeUserFieldDB : BaseDB<EmployeeUserFieldDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("EmployeeUserFields", "IdEmployee INTEGER NOT NULL", "IdField INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("EmployeeUserFields");
		}

		public EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser)
		{
			return Select<EmployeeUserFieldInfo>("EmployeeUserFields", "IdEmployee = @p0", IdUser);
		}

		/// <summary>
		/// Stores a user's value of a field, in place of a former one, and returns its id.
		/// </summary>
		public int InsertEmployeeUserField(EmployeeUserFieldInfo field)
		{
			UpdateEmployeeUserField(field);
			return field.ID;
		}

		/// <summary>
		/// Stores users' values of fields, each in place of a former one; returns them with their ids.
		/// </summary>
		public EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field)
		{
			foreach (EmployeeUserFieldInfo info in field)
				UpdateEmployeeUserField(info);
			return field;
		}

		/// <summary>
		/// Deletes a user's values of every field (the user is deleted).
		/// </summary>
		internal void DeleteEmployeeUserFieldByUserId(int IdUser)
		{
			Delete("EmployeeUserFields", "IdEmployee = @p0", IdUser);
		}

		/// <summary>
		/// Stores a user's value of a field, in place of the former one.
		/// </summary>
		public void UpdateEmployeeUserField(EmployeeUserFieldInfo field)
		{
			EmployeeUserFieldInfo old = Select<EmployeeUserFieldInfo>("EmployeeUserFields", "IdEmployee = @p0 AND IdField = @p1", field.IdEmployee, field.IdField).FirstOrDefault();
			field.ID = old == null ? 0 : old.ID;
			Save("EmployeeUserFields", field, "IdEmployee", field.IdEmployee, "IdField", field.IdField);
		}

		/// <summary>
		/// Deletes every user's value of a field.
		/// </summary>
		public void DeleteEmployeeUserFieldByFieldId(int FieldId)
		{
			Delete("EmployeeUserFields", "IdField = @p0", FieldId);
		}
	}
}
