/*
 * Declares the WCF operations for an employee's user fields: read by user id, insert one or many,
 * update one and delete by field id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface IEmployeeUserField
	{
		[OperationContract]
		EmployeeUserFieldInfo[] GetEmployeeUserFieldByUserId(int IdUser);

		/// <summary>
		/// The bulk insert returns an EmployeeUserFieldInfo array, while the single insert returns
		/// an int.
		/// </summary>
		[OperationContract]
		EmployeeUserFieldInfo[] InsertEmployeeUserFields(EmployeeUserFieldInfo[] field);

		[OperationContract]
		int InsertEmployeeUserField(EmployeeUserFieldInfo field);

		[OperationContract]
		void UpdateEmployeeUserField(EmployeeUserFieldInfo field);

		/// <summary>
		/// Deletes by a field id, not by user id.
		/// </summary>
		[OperationContract]
		void DeleteEmployeeUserFieldByFieldId(int FieldId);
	}
}
