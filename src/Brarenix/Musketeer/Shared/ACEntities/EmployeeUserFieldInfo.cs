using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The value of a user-defined field for one user.
	/// </summary>
	[Serializable]
	public class EmployeeUserFieldInfo : BaseEntityInfo
	{
		public int IdEmployee;

		public int IdField;

		public string tValue = string.Empty;
	}
}
